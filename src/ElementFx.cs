using UnityEngine;

namespace CalvoDex;

// Bolt, hit and landing effects for the current element; elements that are
// not implemented spawn nothing.
internal static class ElementFx
{
    internal static void Spawn(Element element, Vector3 pos, float duration, float radius, float height, Color color)
    {
        var def = ElementRegistry.Get(element);
        // Unimplemented elements spawn nothing here, so callers do not need to check.
        if (!def.Implemented)
        {
            return;
        }

        ElementVfx.Spawn(def, pos, duration, radius, height, color);
    }

    internal static void SpawnLanding(Element element, Vector3 pos, float duration, float radius, Color color)
    {
        var def = ElementRegistry.Get(element);
        if (!def.Implemented)
        {
            return;
        }

        ElementVfx.SpawnLanding(def, pos, duration, radius, color);
    }
}
