// Stand-in for ExtraSlotsCustomSlots (assembly ExtraSlotsCustomSlots): user-defined slots bound in the plugin's
// own cfg. Custom slot 1 is off by default and takes the items named in its item list.
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;

namespace ExtraSlotsCustomSlots
{
    [BepInPlugin("shudnal.ExtraSlotsCustomSlots", "Extra Slots Custom Slots", "1.0.0")]
    public sealed class ExtraSlotsCustomSlotsPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            var enabled = Config.Bind("Custom slot 1", "Enabled", false, "Enable custom slot 1.");
            var items = Config.Bind("Custom slot 1", "Item list", "", "Comma-separated prefab names that the slot takes.");
            var slot = new UserDefinedSlot
            {
                slotEnabled = enabled,
                itemIsValid = item => item?.m_dropPrefab != null
                    && items.Value.Split(',').Select(s => s.Trim()).Contains(item.m_dropPrefab.name)
            };
            UserDefinedSlot.userDefinedSlots = new[] { slot };
            ExtraSlots.Slots.AddCustomSlot(() => slot.slotEnabled.Value, item => slot.itemIsValid(item));
        }
    }

    public sealed class UserDefinedSlot
    {
        public static UserDefinedSlot[] userDefinedSlots = new UserDefinedSlot[0];

        public ConfigEntry<bool> slotEnabled;
        public Func<ItemDrop.ItemData, bool> itemIsValid;
    }
}
