// Stand-in for ExtraSlots (assembly ExtraSlots): the plugin and the slot API that the custom slots register
// with; IsCustomSlotItem tells whether an enabled custom slot takes an item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;

namespace ExtraSlots
{
    [BepInPlugin("shudnal.ExtraSlots", "Extra Slots", "1.0.0")]
    public sealed class ExtraSlotsPlugin : BaseUnityPlugin
    {
    }

    public static class Slots
    {
        private static readonly List<(Func<bool> enabled, Func<ItemDrop.ItemData, bool> takes)> CustomSlots =
            new List<(Func<bool>, Func<ItemDrop.ItemData, bool>)>();

        public static void AddCustomSlot(Func<bool> enabled, Func<ItemDrop.ItemData, bool> takes) => CustomSlots.Add((enabled, takes));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCustomSlotItem(ItemDrop.ItemData item) => CustomSlots.Any(s => s.enabled() && s.takes(item));
    }
}
