/*
 * Spawns elemental visual effects by cloning game prefabs as local, non-networked objects, and
 * keeps other clients in step through routed RPCs. ElementVfx.Spawn uses a Norse effect when one
 * spawns; otherwise it clones bolt, spark and area prefabs and adds a short point light, while
 * SpawnLanding plays an impact ring plus landing prefabs. Each clone passes through ResolvePrefab,
 * instantiation with network init suppressed, Neutralize, optional particle-light disabling, Tint
 * and timed destruction. RpcSync sends element, position and parameters to everybody, whose
 * handlers call ElementFx.Spawn or LandingEffects.Spawn, and it spawns locally when sync is off or
 * sending throws. Harmony patches also hold the cursor and mouse look while the element menu is
 * open, replace or layer the wind strike, and let another plugin's custom slot accept trinkets.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CalvoDex;

internal static class ElementVfx
{
    // Candidate lists that were already reported as missing.
    private static readonly HashSet<string> MissingWarned = new HashSet<string>();

    // A strong, clearly visible impact ring played where an incoming element lands.
    private static readonly string[] LandingWavePrefabs = { "vfx_sledge_iron_hit" };

    // Neutralize failures are reported only once.
    private static bool _neutralizeErrorLogged;

    /// <summary>
    /// The Norse branch returns early only when SpawnVfx gives a non-null object; otherwise the
    /// prefab path runs. For the bolt scale, radius 2 and height 1 give 0.8 + 1.2 + 0.4 = 2.4,
    /// while radius 5 and height 3 give 5.0, clamped to 4.
    /// </summary>
    public static void Spawn(ElementDef def, Vector3 pos, float duration, float radius, float height, Color color)
    {
        // Prefer the Norse effect when the element defines one and it spawns.
        if (!string.IsNullOrEmpty(def.NorseEffectId) &&
            CalvoDex.NorseFx.NorseFxService.SpawnVfx(def.NorseEffectId, pos, UnityEngine.Quaternion.identity, null, duration) != null)
        {
            // The Norse sound plays only together with a Norse visual that actually spawned.
            if (!string.IsNullOrEmpty(def.NorseSfxId))
                CalvoDex.NorseFx.NorseFxService.PlaySfx(def.NorseSfxId, pos);
            return;
        }

        // A zero or negative duration still gives clones half a second of life.
        float lifetime = Mathf.Max(0.5f, duration);
        float scale = Mathf.Clamp(0.8f + (radius * 0.6f) + (height * 0.4f), 0.8f, 4.0f);

        SpawnLocal(def.BoltPrefabs, pos, scale, lifetime, color);
        // Sparks stay at prefab size and are capped at 2.5 s, so a 6 s duration still ends them at
        // 2.5 s.
        SpawnLocal(def.SparkPrefabs, pos, 1f, Mathf.Min(lifetime, 2.5f), color);
        // The area scale is the radius itself within 0.5 to 3, so radius 5 becomes 3.
        SpawnLocal(def.AoePrefabs, pos, Mathf.Clamp(radius, 0.5f, 3.0f), Mathf.Min(lifetime, 2.5f), color);
        // The flash is added even when every prefab list fails to resolve, so something is always
        // seen on this path.
        SpawnFlash(pos, color, radius);
    }

    // Large ground burst + visible wave played at the exact landing point.
    public static void SpawnLanding(ElementDef def, Vector3 pos, float duration, float radius, Color color)
    {
        float lifetime = Mathf.Clamp(duration, 0.5f, 2.5f);
        // Radius 8 gives 2, raised to 1.6 by the clamp; radius 2 gives 0.5, raised to 0.9. The
        // wave itself always lives 5 s, whatever the duration.
        float waveScale = Mathf.Clamp(radius / 4f, 0.9f, 1.6f);

        // Particle lights are disabled on these.
        SpawnLocal(LandingWavePrefabs, pos, waveScale, 5f, color, true);
        // Landing prefabs last between 0.5 and 2.5 s, so a 4 s duration becomes 2.5 s.
        SpawnLocal(def.LandingAoePrefabs, pos, Mathf.Clamp(radius, 0.5f, 3.0f), lifetime, color, true);
        SpawnLocal(def.SparkPrefabs, pos, 1f, lifetime, color, true);
    }

    // A brief tinted point light at the spell so each element is visible even if
    // a particular prefab renders off-screen. Self-destructs quickly.
    private static void SpawnFlash(Vector3 pos, Color color, float radius)
    {
        // The flash is a plain GameObject with no network view, so it exists only on this client.
        var go = new GameObject("Obdator_ElementFlash");
        go.transform.position = pos + Vector3.up * 1.2f;
        var light = go.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = color;
        // The range never drops below 6: radius 0.5 gives 6, radius 1 gives 8.
        light.range = Mathf.Max(6f, radius * 8f);
        light.intensity = 4f;
        UnityEngine.Object.Destroy(go, 0.25f);
    }

    /// <summary>
    /// Returns null when no candidate resolves; callers ignore the returned clone.
    /// </summary>
    private static GameObject SpawnLocal(string[] candidates, Vector3 pos, float scale, float lifetime, Color color, bool disableLights = false)
    {
        var prefab = ResolvePrefab(candidates);
        if (prefab == null)
        {
            return null;
        }

        // Local-only spawn. ZNetView.m_forceDisableInit suppresses ZNetView.Awake's network
        // initialization during Instantiate.
        bool savedForce = ZNetView.m_forceDisableInit;
        // The flag is set only around Instantiate and restored in finally, so an exception cannot
        // leave network init disabled for later objects.
        ZNetView.m_forceDisableInit = true;
        GameObject clone;
        try
        {
            clone = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
        }
        finally
        {
            ZNetView.m_forceDisableInit = savedForce;
        }

        // Multiplies the prefab's own scale instead of overwriting it.
        clone.transform.localScale *= scale;
        // ParticleSystem, TrailRenderer and LineRenderer are not Behaviours, so they survive
        // Neutralize and can still be tinted below.
        Neutralize(clone);
        if (disableLights) DisableParticleLights(clone);
        Tint(clone, color);
        // The clone removes itself after lifetime seconds; nothing else tracks it.
        UnityEngine.Object.Destroy(clone, lifetime);
        return clone;
    }

    // Disable particle-system Lights modules on the clone. This is applied to the
    // landing burst; the main strike VFX keep their lights.
    private static void DisableParticleLights(GameObject go)
    {
        // Passing true includes inactive children, so particle systems enabled later are covered
        // too.
        foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
        {
            // The lights module is a struct handle; setting enabled on it writes through to the
            // particle system.
            var lights = ps.lights;
            if (lights.enabled) lights.enabled = false;
        }
    }

    private static GameObject ResolvePrefab(string[] candidates)
    {
        // With no ZNetScene yet, this returns null silently and does not record a warning.
        if (candidates == null || candidates.Length == 0 || ZNetScene.instance == null)
        {
            return null;
        }

        // Candidates are tried in order and the first one found wins.
        foreach (var name in candidates)
        {
            var prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab != null)
            {
                return prefab;
            }
        }

        // The warning key is the whole joined list, so each distinct list is reported once per
        // session; HashSet.Add returns false on repeats.
        var key = string.Join(", ", candidates);
        if (MissingWarned.Add(key))
        {
            CalvoDexPlugin.Log.LogWarning("Vanilla VFX not found: " + key);
        }
        return null;
    }

    // Behaviours and colliders on the clone are disabled and destroyed, and rigidbodies
    // are made kinematic and destroyed, so only the visuals remain.
    private static void Neutralize(GameObject go)
    {
        // Disabling takes effect at once, stopping scripts this frame, while Destroy is deferred
        // until the end of the frame.
        var behaviours = go.GetComponentsInChildren<Behaviour>(true);
        for (int i = 0; i < behaviours.Length; i++)
        {
            try { behaviours[i].enabled = false; UnityEngine.Object.Destroy(behaviours[i]); }
            catch (Exception e) { LogNeutralizeOnce(e); }
        }

        var colliders = go.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            try { colliders[i].enabled = false; UnityEngine.Object.Destroy(colliders[i]); }
            catch (Exception e) { LogNeutralizeOnce(e); }
        }

        var bodies = go.GetComponentsInChildren<Rigidbody>(true);
        for (int i = 0; i < bodies.Length; i++)
        {
            // Bodies are made kinematic first so physics cannot move the clone before the deferred
            // destroy runs.
            try { bodies[i].isKinematic = true; UnityEngine.Object.Destroy(bodies[i]); }
            catch (Exception e) { LogNeutralizeOnce(e); }
        }
    }

    private static void LogNeutralizeOnce(Exception e)
    {
        // A single flag covers every clone and component type, so only the first failure of the
        // session is logged.
        if (_neutralizeErrorLogged) return;
        _neutralizeErrorLogged = true;
        CalvoDexPlugin.Log.LogWarning("Neutralize error (reported once): " + e.Message);
    }

    private static void Tint(GameObject go, Color color)
    {
        // Only start colours change, so particles already emitted and the end colours of trails
        // and lines keep their prefab values.
        foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = ps.main;
            main.startColor = color;
        }

        foreach (var trail in go.GetComponentsInChildren<TrailRenderer>(true))
        {
            trail.startColor = color;
        }

        foreach (var line in go.GetComponentsInChildren<LineRenderer>(true))
        {
            line.startColor = color;
        }

        foreach (var light in go.GetComponentsInChildren<Light>(true))
        {
            light.color = color;
        }
    }
}

// Keeps other players visually in sync. The elemental effects are sent to every
// client through routed RPCs and spawned there.
internal static class RpcSync
{
    /// <summary>
    /// These names must match on every client for the routed RPCs to reach their handlers.
    /// </summary>
    private const string RpcSpawnVfx = "odin.obdator.zalnorio.mods.spawn";
    private const string RpcLanding = "odin.obdator.zalnorio.mods.landing";

    /// <summary>
    /// Each registration has its own try, so a failure on the first still lets the second register.
    /// </summary>
    public static void EnsureRegistered()
    {
        var rpc = ZRoutedRpc.instance;
        if (rpc == null)
        {
            return;
        }

        try
        {
            // The type parameters must match the argument order sent by Broadcast: element as int,
            // position, colour as Vector3, duration, radius, height.
            rpc.Register<int, Vector3, Vector3, float, float, float>(RpcSpawnVfx, OnSpawnVfx);
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log.LogWarning("VFX RPC already registered: " + e.Message);
        }

        try
        {
            rpc.Register<int, Vector3, float>(RpcLanding, OnLanding);
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log.LogWarning("Landing RPC already registered: " + e.Message);
        }
    }

    public static void Broadcast(Element element, Vector3 pos, float duration, float radius, float height, Color color)
    {
        // When sync is off or the RPC system is not up, only this client sees the effect.
        if (!CalvoDexPlugin.SyncToOthers.Value || ZRoutedRpc.instance == null)
        {
            ElementFx.Spawn(element, pos, duration, radius, height, color);
            return;
        }

        try
        {
            // Alpha is dropped by packing the colour into a Vector3; the handler rebuilds it with
            // alpha 1.
            ZRoutedRpc.instance.InvokeRoutedRPC(
                ZRoutedRpc.Everybody, RpcSpawnVfx, (int)element, pos,
                new Vector3(color.r, color.g, color.b), duration, radius, height);
        }
        catch (Exception e)
        {
            // On a send failure the caster still sees the effect locally.
            CalvoDexPlugin.Log.LogError("VFX RPC failed, spawning locally: " + e);
            ElementFx.Spawn(element, pos, duration, radius, height, color);
        }
    }

    /// <summary>
    /// A null graphics device stops the handler before any spawn, so no clones or lights are
    /// created there.
    /// </summary>
    private static void OnSpawnVfx(long sender, int element, Vector3 pos, Vector3 color, float duration, float radius, float height)
    {
        // No particle or light clones on the null graphics device (headless processes).
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            return;
        }

        try
        {
            // The cast back to Element trusts the sender's int; any failure is logged and
            // swallowed.
            ElementFx.Spawn((Element)element, pos, duration, radius, height, new Color(color.x, color.y, color.z, 1f));
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log.LogError("OnSpawnVfx failed: " + e);
        }
    }

    // Elemental landing burst at `pos`, broadcast to every client.
    public static void BroadcastLanding(Element element, Vector3 pos, float fallHeight)
    {
        // Same local fallback as Broadcast, but only element, position and fall height are sent.
        if (!CalvoDexPlugin.SyncToOthers.Value || ZRoutedRpc.instance == null)
        {
            LandingEffects.Spawn(element, pos, fallHeight);
            return;
        }

        try
        {
            ZRoutedRpc.instance.InvokeRoutedRPC(
                ZRoutedRpc.Everybody, RpcLanding, (int)element, pos, fallHeight);
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log.LogError("Landing RPC failed, spawning locally: " + e);
            LandingEffects.Spawn(element, pos, fallHeight);
        }
    }

    private static void OnLanding(long sender, int element, Vector3 pos, float fallHeight)
    {
        // No particle clones on the null graphics device (headless processes).
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            return;
        }

        try
        {
            LandingEffects.Spawn((Element)element, pos, fallHeight);
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log.LogError("OnLanding failed: " + e);
        }
    }
}

/// <summary>
/// Registration runs after every ZNet Awake; a repeat registration that throws only produces the
/// warning.
/// </summary>
[HarmonyPatch(typeof(ZNet), "Awake")]
internal static class ZNetAwakePatch
{
    private static void Postfix()
    {
        RpcSync.EnsureRegistered();
    }
}

// While a full-screen UI menu is open, keep the cursor unlocked and visible and skip the
// game's mouse capture.
[HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
internal static class CursorCapturePatch
{
    /// <summary>
    /// Returning false makes Harmony skip UpdateMouseCapture entirely while the menu is visible.
    /// </summary>
    private static bool Prefix()
    {
        if (!ElementSelectorUi.IsMenuVisible)
        {
            return true;
        }

        try
        {
            // Errors while setting the cursor are swallowed, and the original is still skipped.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        catch
        {
        }

        return false;
    }
}

[HarmonyPatch(typeof(PlayerController), "LateUpdate")]
internal static class CameraLookPatch
{
    /// <summary>
    /// Skipping LateUpdate and zeroing mouse look keeps the camera from turning while the menu is
    /// used.
    /// </summary>
    private static bool Prefix()
    {
        if (!ElementSelectorUi.IsMenuVisible)
        {
            return true;
        }

        try
        {
            var player = Player.m_localPlayer;
            if (player != null)
            {
                player.SetMouseLook(Vector2.zero);
            }
        }
        catch
        {
        }

        return false;
    }
}

// Turns the wind strike of MT.Magia.WindImpulseVfx.Spawn into an elemental strike.
[HarmonyPatch(typeof(MT.Magia.WindImpulseVfx), "Spawn")]
internal static class WindImpulsePatch
{
    // In Replace mode the original wind strike is skipped; when our effect cannot spawn,
    // the original still runs as a fallback.
    private static bool Prefix(Player player)
    {
        // Any exception here ends in return true, so the original wind strike runs.
        try
        {
            if (!CalvoDexPlugin.Enabled.Value)
            {
                return true;
            }

            if (CalvoDexPlugin.Mode.Value.Equals("Replace", StringComparison.OrdinalIgnoreCase))
            {
                // A successful strike returns true, which becomes false and skips the original; a
                // failed one lets it run.
                return !CalvoDexPlugin.TrySpawnElementStrike(player);
            }
        }
        catch
        {
        }

        return true;
    }

    // In Add mode layer our effect on top of the original wind strike.
    private static void Postfix(Player player)
    {
        try
        {
            // Any mode value other than Replace, in any letter case, counts as layering here.
            if (!CalvoDexPlugin.Enabled.Value || CalvoDexPlugin.Mode.Value.Equals("Replace", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            CalvoDexPlugin.TrySpawnElementStrike(player);
        }
        catch
        {
        }
    }
}

// One extra trinket slot, delivered through custom slot 1 of ExtraSlotsCustomSlots.
// Only applied when enabled in the config.
internal static class SecondTrinketSlot
{
    /// <summary>
    /// Checked against the chainloader's loaded plugins before any reflection.
    /// </summary>
    private const string PluginGuid = "shudnal.ExtraSlotsCustomSlots";

    internal static void Apply(Harmony harmony)
    {
        if (!CalvoDexPlugin.EnableSecondTrinketSlot.Value)
        {
            return;
        }

        if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(PluginGuid))
        {
            CalvoDexPlugin.Log.LogInfo("ExtraSlotsCustomSlots not installed; second trinket slot disabled.");
            return;
        }

        try
        {
            // Type.GetType returns null when the assembly is absent, and the ?. chain carries that
            // null through.
            System.Type customSlot = System.Type.GetType("ExtraSlotsCustomSlots.UserDefinedSlot, ExtraSlotsCustomSlots");
            var slots = customSlot?.GetField("userDefinedSlots", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                ?.GetValue(null) as System.Array;
            // Only the first entry, custom slot 1, is changed.
            object userDefinedSlot = slots != null && slots.Length > 0 ? slots.GetValue(0) : null;
            var itemIsValid = customSlot?.GetField("itemIsValid", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            var slotEnabled = customSlot?.GetField("slotEnabled", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            var isCustomSlotItem = System.Type.GetType("ExtraSlots.Slots, ExtraSlots")
                ?.GetMethod("IsCustomSlotItem", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

            // slotEnabled is not required; without it configEnabled is false and the warning below
            // is logged.
            if (userDefinedSlot == null || itemIsValid == null || isCustomSlotItem == null)
            {
                throw new System.MissingFieldException("ExtraSlots custom slot support was not initialized.");
            }

            var enabled = slotEnabled?.GetValue(userDefinedSlot) as BepInEx.Configuration.ConfigEntry<bool>;
            bool configEnabled = enabled != null && enabled.Value;
            if (!configEnabled)
            {
                CalvoDexPlugin.Log.LogWarning("ExtraSlotsCustomSlots custom slot 1 is disabled; set Enabled=true in shudnal.ExtraSlotsCustomSlots.cfg.");
            }

            // The existing predicate is read before the field is replaced so the new one can call
            // it.
            var original = itemIsValid.GetValue(userDefinedSlot) as System.Func<ItemDrop.ItemData, bool>;
            harmony.Patch(isCustomSlotItem, postfix: new HarmonyMethod(typeof(SecondTrinketSlot), nameof(IsCustomSlotItemPostfix)));

            // An item is accepted if the original predicate accepts it or it is a trinket.
            itemIsValid.SetValue(userDefinedSlot, new System.Func<ItemDrop.ItemData, bool>(item =>
                (original != null && original(item)) || IsTrinket(item)));

            if (configEnabled)
            {
                CalvoDexPlugin.Log.LogInfo("Second trinket slot enabled through ExtraSlotsCustomSlots custom slot 1.");
            }
        }
        catch (System.Exception e)
        {
            CalvoDexPlugin.Log.LogError("Could not enable the second trinket slot: " + e);
        }
    }

    private static bool IsTrinket(ItemDrop.ItemData item)
    {
        // Null item or null shared data counts as not a trinket.
        return item != null && item.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trinket;
    }

    // Trinkets are never reported as custom slot items, so they stay available
    // for the extra trinket slot.
    private static void IsCustomSlotItemPostfix(ItemDrop.ItemData item, ref bool __result)
    {
        // Only a true result is turned to false, and only for trinkets; other items keep the
        // original answer.
        if (__result && IsTrinket(item))
        {
            __result = false;
        }
    }
}
