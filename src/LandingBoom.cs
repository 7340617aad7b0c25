using System;
using HarmonyLib;
using UnityEngine;
using CalvoDex.NorseFx;

namespace CalvoDex;

internal static class LandingBoom
{
    internal const string EffectId = "norse.landing.lightning_boom";
    // vanilla sledge hit, the primary landing impact
    private const string ThorVfxPrefab = "vfx_sledge_iron_hit";
    private const string ThorSfxPrefab = "sfx_sledge_iron_hit";
    private const float DestroyAfter = 5f;
    private static bool _thorVfxWarned;
    private static bool _thorSfxWarned;

    internal static void Spawn(Vector3 position, float fallHeight)
    {
        // no point rendering anything on a headless server
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            return;
        }
        if (!CalvoDexPlugin.Enabled.Value || !CalvoDexPlugin.LandingBoom.Value)
        {
            return;
        }
        try
        {
            // the vanilla sledge hit first, the Norse boom if it is missing
            if (SpawnThorImpact(position))
            {
                return; // Thor VFX on screen, done
            }
            var boom = NorseFxService.SpawnVfx(EffectId, position, Quaternion.identity, null, 3f, 1f);
            if (boom != null)
            {
                NorseFxService.PlaySfx(EffectId, position, null);
                return; // Norse boom on screen, done
            }
            // last resort : the plain lightning burst
            var lightning = ElementRegistry.Get(Element.Lightning);
            // Lightning is always used here, whatever the current element is.
            ElementFx.Spawn(Element.Lightning, position, 1.5f, 1f, 1f, lightning.Tint);
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log?.LogWarning("Landing boom failed: " + e.Message);
        }
    }

    // the vanilla iron sledge hit burst plus its sound
    private static bool SpawnThorImpact(Vector3 position)
    {
        if (ZNetScene.instance == null)
        {
            return false;
        }
        var prefab = ZNetScene.instance.GetPrefab(ThorVfxPrefab);
        if (prefab == null)
        {
            // The warning is logged once per session, not on every landing.
            if (!_thorVfxWarned)
            {
                _thorVfxWarned = true;
                CalvoDexPlugin.Log?.LogWarning("Vanilla VFX not found: " + ThorVfxPrefab + " (using Norse fallback)");
            }
            return false;
        }
        SpawnLocal(prefab, position);
        PlayImpactSound(position);
        return true;
    }

    // Thor's hammer-impact sound. Falls back silently if the prefab is missing.
    internal static void PlayImpactSound(Vector3 position)
    {
        if (ZNetScene.instance == null)
        {
            return;
        }
        try
        {
            var prefab = ZNetScene.instance.GetPrefab(ThorSfxPrefab);
            if (prefab != null)
            {
                SpawnLocal(prefab, position);
            }
            else if (!_thorSfxWarned)
            {
                _thorSfxWarned = true;
                CalvoDexPlugin.Log?.LogWarning("Vanilla SFX not found: " + ThorSfxPrefab);
            }
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log?.LogWarning("Landing impact sound failed: " + e.Message);
        }
    }

    private static void SpawnLocal(GameObject prefab, Vector3 position)
    {
        var clone = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        // Clones are always destroyed after 5 s, whatever the prefab does on its own.
        UnityEngine.Object.Destroy(clone, DestroyAfter);
    }
}

// Detects a heavy landing of the local player wearing the ring of the current
// element, broadcasts the landing effect and optionally damages enemies
// around the impact point.
[HarmonyPatch(typeof(Character), "UpdateGroundContact")]
internal static class LandingBoomPatch
{
    // short cooldown so one landing only fires once
    private static float _nextAllowedTime;

    private static readonly AccessTools.FieldRef<Character, bool> GroundContact =
        AccessTools.FieldRefAccess<Character, bool>("m_groundContact");
    private static readonly AccessTools.FieldRef<Character, float> MaxAirAltitude =
        AccessTools.FieldRefAccess<Character, float>("m_maxAirAltitude");
    private static readonly AccessTools.FieldRef<Character, Vector3> GroundContactPoint =
        AccessTools.FieldRefAccess<Character, Vector3>("m_groundContactPoint");

    // lowest enabled threshold : the landing boom height, or the thunder
    // height when thunder is enabled for the current element
    private static float LandingThreshold(bool landingBoom, bool landingThunder)
    {
        // Returns float.MaxValue when neither flag is set; Prefix returns before that happens.
        float min = float.MaxValue;
        if (landingBoom)
        {
            min = Mathf.Min(min, CalvoDexPlugin.LandingHeight.Value);
        }
        if (landingThunder)
        {
            // thunder never triggers below the landing height
            min = Mathf.Min(min, Mathf.Max(CalvoDexPlugin.LandingThunderHeight.Value, CalvoDexPlugin.LandingHeight.Value));
        }
        return min;
    }

    /// <summary>
    /// Runs before the game updates ground contact, so the max air altitude from the fall is still
    /// available.
    /// </summary>
    private static void Prefix(Character __instance)
    {
        try
        {
            var player = __instance as Player;
            // Only the local player triggers, so each client handles its own landing and
            // broadcasts it.
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            Element element = ElementRegistry.Current;
            ElementDef def = ElementRegistry.Get(element);
            bool landingBoom = CalvoDexPlugin.LandingBoom.Value;
            bool landingThunder = element == Element.Lightning && CalvoDexPlugin.LandingThunder.Value;
            // nothing to do when neither landing effect is enabled
            if (!CalvoDexPlugin.Enabled.Value || !def.Implemented
                || !ObdatorRings.IsEquipped(player, element) || (!landingBoom && !landingThunder))
            {
                return;
            }

            if (!GroundContact(__instance) || __instance.IsDead() || __instance.IsTeleporting() || __instance.IsSwimming())
            {
                return;
            }

            // Fall distance is the peak altitude minus the current height; falling from 12 to 2
            // gives 10.
            float fallDistance = MaxAirAltitude(__instance) - __instance.transform.position.y;
            if (fallDistance < LandingThreshold(landingBoom, landingThunder))
            {
                return;
            }

            if (Time.time < _nextAllowedTime)
            {
                return;
            }
            // Set before effects and damage run, so an exception below does not allow a repeat
            // fire.
            _nextAllowedTime = Time.time + 0.5f;

            Vector3 pos = GroundContactPoint(__instance);
            // A zero contact point is treated as unset and replaced by the player's position.
            if (pos == Vector3.zero)
            {
                pos = __instance.transform.position;
            }

            // thunder depends on the fall height only
            bool thunder = landingThunder && LandingThunder.IsAboveThreshold(fallDistance);
            // The broadcast happens even when damage is turned off; only the damage step below
            // depends on the Damage setting.
            RpcSync.BroadcastLanding(element, pos, fallDistance);

            if (!CalvoDexPlugin.Damage.Value)
            {
                return;
            }
            // Thunder replaces the boom damage, so both are never applied on the same landing.
            if (thunder)
            {
                LandingThunder.Damage(player, pos, fallDistance);
            }
            else if (landingBoom)
            {
                CalvoDexPlugin.DamageEnemiesAt(player, pos, CalvoDexPlugin.LandingRadius.Value, element);
            }
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log?.LogWarning("Landing boom check failed: " + e.Message);
        }
    }
}
