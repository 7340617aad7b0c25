/*
 * Holds the fixed table of the five element definitions and the locally chosen element. Each
 * ElementDef is an immutable record of an element's display name, hex tint, damage type, stagger
 * multiplier and ordered prefab-name lists. Get finds a definition by casting the enum to an index
 * into All, and Parse turns a stored name back into an enum value. Current is a plain static
 * property that raises no change notification, so the selector wheel polls it.
 */
using System;
using UnityEngine;

namespace CalvoDex;

/// <summary>
/// Every property is get-only and set once in the constructor, so a definition never changes after
/// the registry builds it.
/// </summary>
internal sealed class ElementDef
{
    internal Element Id { get; }
    internal string Name { get; }
    // base tint #RRGGBB : the effect's colors derive from it
    internal string ColorHex { get; }
    internal bool Implemented { get; }
    internal ElementDamage Damage { get; }
    internal float StaggerMultiplier { get; }
    // vanilla VFX prefab names, first found wins (impact on a hit)
    internal string[] BoltPrefabs { get; }
    internal string[] AoePrefabs { get; }
    // landing shockwave/burst (falls back to weapon AoE VFX)
    internal string[] LandingAoePrefabs { get; }
    // vanilla spark/hit prefab names, first found wins
    internal string[] SparkPrefabs { get; }
    // optional norse.* VFX/SFX ids
    internal string NorseEffectId { get; }
    internal string NorseSfxId { get; }

    internal ElementDef(Element id, string name, string colorHex, bool implemented, ElementDamage damage, float staggerMultiplier, string[] boltPrefabs, string[] aoePrefabs, string[] sparkPrefabs, string[] landingAoePrefabs = null, string norseEffectId = null, string norseSfxId = null)
    {
        Id = id;
        Name = name;
        ColorHex = colorHex;
        Implemented = implemented;
        Damage = damage;
        StaggerMultiplier = staggerMultiplier;
        BoltPrefabs = boltPrefabs;
        AoePrefabs = aoePrefabs;
        // A null landing list reuses the AoE array itself, so Lightning, Rock and Poison use the
        // same array for both roles.
        LandingAoePrefabs = landingAoePrefabs ?? aoePrefabs;
        SparkPrefabs = sparkPrefabs;
        NorseEffectId = norseEffectId;
        NorseSfxId = norseSfxId;
    }

    /// <summary>
    /// Parsed again on every read rather than stored, so each access to Tint goes through
    /// ParseColor.
    /// </summary>
    internal Color Tint => CalvoDexPlugin.ParseColor(ColorHex);
}

// Single source for the five elements. Current is local-only, so it's a plain
// property.
internal static class ElementRegistry
{
    // index = Element enum value (0..4), safe to iterate in the menu order
    internal static readonly ElementDef[] All =
    {
        new ElementDef(Element.Lightning, "Foudre", "59BFFF", true,
            ElementDamage.Lightning, 1f,
            new[] { "fx_Lightning" }, new[] { "lightningAOE" }, new[] { "fx_chainlightning_hit" }),
        new ElementDef(Element.Rock, "Roche", "B08A5A", true,
            ElementDamage.Blunt, 2f,
            new[] { "vfx_RockHit", "vfx_stonegolem_attack_hit" },
            new[] { "vfx_RockDestroyed_large", "vfx_RockDestroyed", "vfx_RockHit" },
            new[] { "vfx_RockHit", "vfx_stonegolem_attack_hit" }),
        new ElementDef(Element.Fire, "Feu", "FF7A3C", true,
            ElementDamage.Fire, 1f,
            new[] { "fireball_explosion", "fx_fireball_explosion", "fx_groundfire", "fx_burning" },
            new[] { "fx_groundfire" },
            new[] { "fx_sword_fire_hit", "fx_burning" },
            new[] { "fireball_explosion", "fx_fireball_explosion", "fx_groundfire" }),
        new ElementDef(Element.Poison, "Poison", "8BD450", true,
            ElementDamage.Poison, 1f,
            new[] { "vfx_BombBlob_explode_poison", "vfx_BombBlob_explode_poisonelite", "vfx_Poison" },
            new[] { "vfx_BombBlob_explode_poisonelite", "vfx_BombBlob_explode_poison", "vfx_Poison" },
            new[] { "vfx_poisonarrow_hit", "vfx_Poison" }),
        new ElementDef(Element.Ice, "Glace", "9FE8FF", true,
            ElementDamage.Frost, 1f,
            new[] { "vfx_BombBlob_explode_frost", "FenringIceNova_aoe", "vfx_FrostOrbs" },
            new[] { "FenringIceNova_aoe", "vfx_BombBlob_explode_frost", "vfx_Frost" },
            new[] { "fx_iceshard_hit", "vfx_frostarrow_hit", "vfx_blob_frost_hit" },
            new[] { "vfx_BombBlob_explode_frost", "vfx_Frost", "FenringIceNova_aoe" })
    };

    internal static ElementDef Get(Element id)
    {
        // Casts the enum to an array index, so All must stay ordered by the enum's integer values.
        // Any value outside 0..Length-1, such as one cast from an out-of-range int, falls back to
        // the first entry, Lightning.
        int i = (int)id;
        if (i < 0 || i >= All.Length)
        {
            return All[0];
        }
        return All[i];
    }

    // accepts the display name, the enum name, or the old Vent/Wind ids
    internal static Element Parse(string name)
    {
        // Null or empty input skips all matching and yields Lightning, the same result as an
        // unrecognised name.
        if (!string.IsNullOrEmpty(name))
        {
            // Legacy wind names are checked before the table search, so a stored "Wind" loads as
            // Rock instead of falling through to the Lightning default.
            if (string.Equals(name, "Vent", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Wind", StringComparison.OrdinalIgnoreCase))
            {
                return Element.Rock;
            }
            foreach (var def in All)
            {
                // Matches either the display name or the enum name, ignoring case: "glace" and
                // "ICE" both return Element.Ice.
                if (string.Equals(def.Name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(def.Id.ToString(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return def.Id;
                }
            }
        }
        return Element.Lightning;
    }

    /// <summary>
    /// Defaults to Lightning. Setting it notifies no one, so the selector compares it with its last
    /// rendered value each frame.
    /// </summary>
    internal static Element Current { get; set; } = Element.Lightning;
}
