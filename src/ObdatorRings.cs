/*
 * Adds five element-specific Obdator silver rings, each cloned from a base ring prefab through
 * Jotunn's item manager and given English and French names and descriptions. It also answers
 * queries about the rings the player has equipped and at what quality. Register runs its work at
 * most once, and it stops before adding anything if the base prefab cannot be found. The query
 * methods scan the player's equipped items on every call and recognise a ring either by its drop
 * prefab name or by its localization name token. GetDamageMultiplier turns the equipped quality
 * for one element into a damage factor using two plugin config values.
 */
using System;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CalvoDex;

internal static class ObdatorRings
{
    /// <summary>
    /// Quality ceiling written into every cloned ring's shared data; IsAnyMaxRingEquipped compares
    /// the best equipped quality against it.
    /// </summary>
    internal const int MaxQuality = 4;
    /// <summary>
    /// Prefab every ring is cloned from, so each ring starts with its properties before
    /// RegisterRing overrides the ones listed there.
    /// </summary>
    private const string BasePrefab = "SilverRing";
    /// <summary>
    /// Set before the try block, so a registration that fails or is skipped because the base prefab
    /// is missing is not attempted again on later calls.
    /// </summary>
    private static bool _registered;

    internal static void Register()
    {
        if (_registered) return;
        _registered = true;
        try
        {
            // Without the base prefab, neither the localizations nor any ring is registered.
            if (PrefabManager.Instance.GetPrefab(BasePrefab) == null)
            {
                CalvoDexPlugin.Log.LogError("EpicLoot SilverRing prefab not found; Obdator rings are disabled.");
                return;
            }
            RegisterLocalizations();
            // Each RegisterRing call has its own try/catch, so one ring failing to register does
            // not stop the remaining elements.
            RegisterRing(Element.Lightning);
            RegisterRing(Element.Rock);
            RegisterRing(Element.Fire);
            RegisterRing(Element.Poison);
            RegisterRing(Element.Ice);
        }
        catch (Exception ex) { CalvoDexPlugin.Log.LogError("Obdator ring registration failed: " + ex); }
    }

    /// <summary>
    /// True when at least one equipped ring of this element has quality 1 or more.
    /// </summary>
    internal static bool IsEquipped(Player player, Element element) => GetEquippedQuality(player, element) > 0;
    /// <summary>
    /// Compares against the highest quality across all elements, so a quality-4 Fire ring counts
    /// even when checking for another element.
    /// </summary>
    internal static bool IsAnyMaxRingEquipped(Player player) => GetBestEquippedQuality(player) >= MaxQuality;

    /// <summary>
    /// Highest quality among all equipped Obdator rings, whatever the element. Returns 0 when
    /// there is no player, no inventory or no ring.
    /// </summary>
    internal static int GetBestEquippedQuality(Player player)
    {
        if (player == null) return 0;
        Inventory inventory = player.GetInventory();
        if (inventory == null) return 0;
        int result = 0;
        foreach (ItemDrop.ItemData item in inventory.GetEquippedItems())
        {
            // IsObdatorRing matches by name prefix, so rings of all five elements count here.
            if (item == null || item.m_shared == null || !IsObdatorRing(item)) continue;
            // Keeps the highest value: equipped rings of quality 2 and 4 give 4.
            result = Mathf.Max(result, item.m_quality);
        }
        return result;
    }

    /// <summary>
    /// Returns 1 (no change) without a matching ring. Otherwise the base bonus is clamped to 0–1
    /// and the per-level bonus is floored at 0. Example: base 0.2, per-level 0.1, quality 3 gives 1
    /// + 0.2 + 0.1 × 2 = 1.4.
    /// </summary>
    internal static float GetDamageMultiplier(Player player, Element element)
    {
        int quality = GetEquippedQuality(player, element);
        if (quality <= 0) return 1f;
        float baseBonus = Mathf.Clamp01(CalvoDexPlugin.RingDamageBonus.Value);
        float perLevel = Mathf.Max(0f, CalvoDexPlugin.RingDamageBonusPerLevel.Value);
        return 1f + baseBonus + perLevel * (quality - 1);
    }

    /// <summary>
    /// Returns 0 for an element with no prefab name, for a missing player or inventory, or when no
    /// equipped item matches. Otherwise it returns the highest quality among the matching items.
    /// </summary>
    internal static int GetEquippedQuality(Player player, Element element)
    {
        string prefabName = PrefabName(element);
        if (player == null || prefabName == null) return 0;
        Inventory inventory = player.GetInventory();
        if (inventory == null) return 0;
        string token = NameToken(element);
        int result = 0;
        foreach (ItemDrop.ItemData item in inventory.GetEquippedItems())
        {
            if (item == null || !Matches(item, prefabName, token)) continue;
            result = Mathf.Max(result, item.m_quality);
        }
        return result;
    }

    /// <summary>
    /// Either check is enough, so an item whose drop prefab reference is null is still recognised
    /// by its shared name token.
    /// </summary>
    private static bool Matches(ItemDrop.ItemData item, string prefabName, string token)
        => (item.m_dropPrefab != null && item.m_dropPrefab.name == prefabName)
        || (item.m_shared != null && item.m_shared.m_name == token);

    /// <summary>
    /// Prefix version of Matches, covering every element's prefab name and name token at once.
    /// </summary>
    private static bool IsObdatorRing(ItemDrop.ItemData item)
        => (item.m_dropPrefab != null && item.m_dropPrefab.name.StartsWith("ObdatorSilverRing", StringComparison.Ordinal))
        || (item.m_shared != null && item.m_shared.m_name != null && item.m_shared.m_name.StartsWith("$item_obdator_silverring", StringComparison.Ordinal));

    /// <summary>
    /// Builds one ring item for the element, overrides its shared data, and hands it to the item
    /// manager. Any exception is logged, not thrown.
    /// </summary>
    private static void RegisterRing(Element element)
    {
        try
        {
            // Crafted and repaired at the forge and needs station level 2. Name and Description
            // are the tokens that RegisterLocalizations fills.
            ItemConfig config = new()
            {
                Name = NameToken(element),
                Description = DescriptionToken(element),
                StackSize = 1,
                Weight = 0.1f,
                Amount = 1,
                CraftingStation = "forge",
                RepairStation = "forge",
                MinStationLevel = 2,
                Requirements = Requirements(element)
            };
            // Clones BasePrefab under the element's prefab name, which is the name that Matches
            // later compares against.
            CustomItem item = new(PrefabName(element), BasePrefab, config);
            ItemDrop drop = item.ItemDrop;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                CalvoDexPlugin.Log.LogError("Could not clone ring prefab: " + PrefabName(element));
                return;
            }
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            // These overwrite values copied from the base prefab. Durability is turned off, and
            // each ring becomes a one-per-stack trinket with quality up to MaxQuality.
            shared.m_itemType = ItemDrop.ItemData.ItemType.Trinket;
            shared.m_useDurability = false;
            shared.m_maxDurability = 100f;
            shared.m_maxQuality = MaxQuality;
            shared.m_maxStackSize = 1;
            shared.m_weight = 0.1f;
            drop.m_itemData.m_durability = 100f;
            // Points the item data at the clone, so items made from it carry the clone as their
            // drop prefab for the name checks in Matches and IsObdatorRing.
            drop.m_itemData.m_dropPrefab = drop.gameObject;
            // A false result is only logged, so the rest of registration continues.
            if (!ItemManager.Instance.AddItem(item)) CalvoDexPlugin.Log.LogError("Could not register ring item: " + PrefabName(element));
        }
        catch (Exception ex) { CalvoDexPlugin.Log.LogError("Could not register ring " + PrefabName(element) + ": " + ex); }
    }

    /// <summary>
    /// Jotunn's RequirementConfig takes item, amount to craft, extra amount per upgrade level, and
    /// whether it is recovered. For example, Silver is 20 to craft plus 5 per upgrade. An unknown
    /// element gets an empty list.
    /// </summary>
    private static RequirementConfig[] Requirements(Element element)
    {
        switch (element)
        {
            case Element.Lightning: return new[] { new RequirementConfig("Silver", 20, 5, true), new RequirementConfig("Crystal", 10, 2, true), new RequirementConfig("Thunderstone", 2, 1, true), new RequirementConfig("FineWood", 10, 2, true) };
            case Element.Rock: return new[] { new RequirementConfig("Silver", 20, 5, true), new RequirementConfig("Stone", 50, 12, true), new RequirementConfig("Crystal", 10, 2, true), new RequirementConfig("FineWood", 10, 2, true) };
            case Element.Fire: return new[] { new RequirementConfig("Silver", 20, 5, true), new RequirementConfig("Ruby", 2, 1, true), new RequirementConfig("SurtlingCore", 5, 1, true), new RequirementConfig("Coal", 20, 5, true) };
            case Element.Poison: return new[] { new RequirementConfig("Silver", 20, 5, true), new RequirementConfig("Ooze", 10, 2, true), new RequirementConfig("Bloodbag", 5, 1, true), new RequirementConfig("BoneFragments", 20, 5, true) };
            case Element.Ice: return new[] { new RequirementConfig("Silver", 20, 5, true), new RequirementConfig("FreezeGland", 5, 1, true), new RequirementConfig("Crystal", 10, 2, true), new RequirementConfig("FineWood", 10, 2, true) };
            default: return Array.Empty<RequirementConfig>();
        }
    }

    /// <summary>
    /// Returns null for any other element value, which GetEquippedQuality treats as no ring.
    /// </summary>
    private static string PrefabName(Element element) => element switch
    {
        Element.Lightning => "ObdatorSilverRingLightning",
        Element.Rock => "ObdatorSilverRingRock",
        Element.Fire => "ObdatorSilverRingFire",
        Element.Poison => "ObdatorSilverRingPoison",
        Element.Ice => "ObdatorSilverRingIce",
        _ => null
    };

    /// <summary>
    /// These tokens become each item's shared m_name through ItemConfig.Name, so Matches can
    /// compare against them directly.
    /// </summary>
    private static string NameToken(Element element) => element switch
    {
        Element.Lightning => "$item_obdator_silverring_lightning",
        Element.Rock => "$item_obdator_silverring_rock",
        Element.Fire => "$item_obdator_silverring_fire",
        Element.Poison => "$item_obdator_silverring_poison",
        Element.Ice => "$item_obdator_silverring_ice",
        _ => null
    };

    private static string DescriptionToken(Element element) => NameToken(element) + "_desc";

    /// <summary>
    /// Uses the same token strings that NameToken and DescriptionToken produce, with a "_desc"
    /// suffix for each description.
    /// </summary>
    private static void RegisterLocalizations()
    {
        AddLocalization("$item_obdator_silverring_lightning", "Obdator Silver Ring — Lightning", "Bague en argent de Obdator — Foudre");
        AddLocalization("$item_obdator_silverring_lightning_desc", "A Obdator silver ring attuned to Lightning. Equip it to enable the Lightning element.", "Une bague en argent de Obdator accordée à la Foudre. À équiper pour activer l’élément Foudre.");
        AddLocalization("$item_obdator_silverring_rock", "Obdator Silver Ring — Rock", "Bague en argent de Obdator — Roche");
        AddLocalization("$item_obdator_silverring_rock_desc", "A Obdator silver ring attuned to Rock. Equip it to enable the Rock element.", "Une bague en argent de Obdator accordée à la Roche. À équiper pour activer l’élément Roche.");
        AddLocalization("$item_obdator_silverring_fire", "Obdator Silver Ring — Fire", "Bague en argent de Obdator — Feu");
        AddLocalization("$item_obdator_silverring_fire_desc", "A Obdator silver ring attuned to Fire. Equip it to enable the Fire element.", "Une bague en argent de Obdator accordée au Feu. À équiper pour activer l’élément Feu.");
        AddLocalization("$item_obdator_silverring_poison", "Obdator Silver Ring — Poison", "Bague en argent de Obdator — Poison");
        AddLocalization("$item_obdator_silverring_poison_desc", "A Obdator silver ring attuned to Poison. Equip it to enable the Poison element.", "Une bague en argent de Obdator accordée au Poison. À équiper pour activer l’élément Poison.");
        AddLocalization("$item_obdator_silverring_ice", "Obdator Silver Ring — Ice", "Bague en argent de Obdator — Glace");
        AddLocalization("$item_obdator_silverring_ice_desc", "A Obdator silver ring attuned to Ice. Equip it to enable the Ice element.", "Une bague en argent de Obdator accordée à la Glace. À équiper pour activer l’élément Glace.");
    }

    /// <summary>
    /// AddTranslation takes its language and token by ref, so both are held in local variables. A
    /// failure only logs a warning for that token and does not stop the other localizations.
    /// </summary>
    private static void AddLocalization(string token, string english, string french)
    {
        try
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            string englishLanguage = "English";
            localization.AddTranslation(ref englishLanguage, ref token, english);
            string frenchLanguage = "French";
            localization.AddTranslation(ref frenchLanguage, ref token, french);
        }
        catch (Exception ex) { CalvoDexPlugin.Log.LogWarning("Could not add localization " + token + ": " + ex.Message); }
    }
}
