// Stand-in for Jötunn, the Valheim library (Jotunn.dll): prefabs, custom items cloned from a base prefab with
// their recipe, the item registry and per-language translations.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Configs
{
    public sealed class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }
    }

    public sealed class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int StackSize { get; set; } = 1;
        public float Weight { get; set; } = 1f;
        public int Amount { get; set; } = 1;
        public string CraftingStation { get; set; }
        public string RepairStation { get; set; }
        public int MinStationLevel { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];

        internal void Apply(ItemDrop drop)
        {
            var shared = drop.m_itemData.m_shared;
            shared.m_name = Name ?? shared.m_name;
            shared.m_description = Description ?? shared.m_description;
            shared.m_maxStackSize = StackSize;
            shared.m_weight = Weight;
        }

        internal Recipe GetRecipe(ItemDrop drop) => new Recipe
        {
            m_item = drop,
            m_amount = Amount,
            m_craftingStation = CraftingStation,
            m_repairStation = RepairStation,
            m_minStationLevel = MinStationLevel,
            m_resources = Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = r.Item, m_amount = r.Amount, m_amountPerLevel = r.AmountPerLevel, m_recover = r.Recover
            }).ToArray()
        };
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomItem
    {
        // Clones the base prefab under the new name and applies the config to the clone's data.
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = Managers.PrefabManager.Instance.GetPrefab(basePrefabName);
            if (basePrefab == null)
            {
                return;
            }
            ItemPrefab = Object.Instantiate(basePrefab);
            ItemPrefab.name = name;
            EngineLoop.MakePrefab(ItemPrefab);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            if (ItemDrop != null)
            {
                itemConfig.Apply(ItemDrop);
                Recipe = itemConfig.GetRecipe(ItemDrop);
            }
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public Recipe Recipe { get; }
    }

    public sealed class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _translations = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(ref string language, ref string token, string translation)
        {
            if (!_translations.TryGetValue(language, out var table))
            {
                _translations[language] = table = new Dictionary<string, string>();
            }
            table[token.TrimStart('$')] = translation;
        }

        public string TryTranslate(string language, string token)
            => _translations.TryGetValue(language, out var table) && table.TryGetValue(token.TrimStart('$'), out string text) ? text : token;
    }
}

namespace Jotunn.Managers
{
    public sealed class PrefabManager
    {
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        public static PrefabManager Instance { get; } = new PrefabManager();

        public void AddPrefab(GameObject prefab) => _prefabs[prefab.name] = prefab;

        // Custom prefabs first, then the game's.
        public GameObject GetPrefab(string name)
            => _prefabs.TryGetValue(name, out GameObject prefab) ? prefab : ZNetScene.instance?.GetPrefab(name);
    }

    public sealed class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public List<CustomItem> Items { get; } = new List<CustomItem>();

        // True once a name.
        public bool AddItem(CustomItem customItem)
        {
            if (customItem.ItemPrefab == null || Items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                return false;
            }
            Items.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            return true;
        }
    }

    public sealed class LocalizationManager
    {
        private readonly CustomLocalization _localization = new CustomLocalization();
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        public CustomLocalization GetLocalization() => _localization;
    }
}
