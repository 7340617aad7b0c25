using System.Collections.Generic;

namespace CalvoDex.NorseFx
{
    // The Norse effects that the plugin selects by id, each a prefab and/or a sound inside norsefx.bundle.
    internal static class NorseFxCatalog
    {
        private static readonly Dictionary<string, NorseFxEntry> Entries = new Dictionary<string, NorseFxEntry>
        {
            [LandingBoom.EffectId] = new NorseFxEntry(
                LandingBoom.EffectId,
                prefabPath: "Assets/NorseFx/LandingLightningBoom.prefab",
                sfxPath: "Assets/NorseFx/LandingLightningBoom.wav",
                lifetime: 3f)
        };

        internal static int Count => Entries.Count;

        internal static bool TryGet(string id, out NorseFxEntry entry)
        {
            entry = null;
            return id != null && Entries.TryGetValue(id, out entry);
        }
    }
}
