/*
 * Declares script effects, loads their prefabs and sounds from a bundle file next to the plugin
 * assembly, and spawns them in the world. NorseFxService looks an id up in NorseFxCatalog, asks
 * NorseFxResolver for the prefab or clip, then either instantiates the prefab or builds an object
 * carrying an AudioSource, and schedules its destruction. The resolver keeps one shared bundle,
 * per-path caches and a set of warning keys, all static; Unload resets the bundle and caches
 * together. Most failures return null or false and log a warning once per key instead of throwing.
 */
using System;
using BepInEx.Configuration;

namespace CalvoDex.NorseFx
{
    // Script-declared VFX/SFX entry. An entry with no prefab is sound-only, one with
    // no sound is visual-only.
    internal sealed class NorseFxEntry
    {
        /// <summary>
        /// Defaults give a 5 second lifetime, full volume and a 10 to 50 unit audible range. Both
        /// paths may be null; an entry with neither is never spawned, because SpawnVfx and PlaySfx
        /// check HasVfx and HasSfx first.
        /// </summary>
        internal NorseFxEntry(
            string id,
            string prefabPath = null,
            string sfxPath = null,
            float lifetime = 5f,
            bool loop = false,
            float volume = 1f,
            float minDistance = 10f,
            float maxDistance = 50f,
            float sfxStartTime = 0f)
        {
            Id = id;
            PrefabPath = prefabPath;
            SfxPath = sfxPath;
            Lifetime = lifetime;
            Loop = loop;
            Volume = volume;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            SfxStartTime = sfxStartTime;
        }

        internal string Id { get; }
        internal string PrefabPath { get; }
        internal string SfxPath { get; }
        /// <summary>
        /// Seconds before SpawnVfx destroys the instance. A lifetime passed to SpawnVfx overrides
        /// it, and zero or less keeps the instance alive.
        /// </summary>
        internal float Lifetime { get; }
        /// <summary>
        /// A looping sound gets no scheduled destruction, so its caller must end it with Stop.
        /// </summary>
        internal bool Loop { get; }
        internal float Volume { get; }
        /// <summary>
        /// Min and max distance feed the AudioSource's logarithmic rolloff in PlaySfx.
        /// </summary>
        internal float MinDistance { get; }
        internal float MaxDistance { get; }

        // Where playback begins within the clip, in seconds. 0 = from the top.
        // Ignored at play time unless it lies within the clip's length.
        internal float SfxStartTime { get; }

        /// <summary>
        /// An empty path counts as absent, the same as null.
        /// </summary>
        internal bool HasVfx => !string.IsNullOrEmpty(PrefabPath);
        internal bool HasSfx => !string.IsNullOrEmpty(SfxPath);
    }

    // Loads prefabs and audio clips out of the FX bundle that sits next to the plugin
    // assembly. Load failure degrades to no-op per asset: callers get null and a
    // one-time warning.
    internal static class NorseFxResolver
    {
        private const string BundleFileName = "norsefx.bundle";

        private static UnityEngine.AssetBundle _bundle;
        private static bool _loadAttempted;

        internal static string BundlePath
        {
            get
            {
                // GetDirectoryName returns null for a root path, so "." falls back to the current
                // working directory.
                string dir = System.IO.Path.GetDirectoryName(
                                 System.Reflection.Assembly.GetExecutingAssembly().Location) ?? ".";
                return System.IO.Path.Combine(dir, BundleFileName);
            }
        }

        /// <summary>
        /// Only checks that the file exists and does not load it. IsAvailable, by contrast,
        /// triggers the one-time load on first read.
        /// </summary>
        internal static bool BundlePresent => System.IO.File.Exists(BundlePath);

        internal static bool IsAvailable => Bundle != null;

        internal static UnityEngine.GameObject LoadPrefab(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            // Unity's overloaded null check makes a destroyed cached asset compare as null, so it
            // is loaded again rather than returned.
            if (PrefabCache.TryGetValue(assetPath, out UnityEngine.GameObject cached) && cached != null) return cached;

            UnityEngine.AssetBundle bundle = Bundle;
            // No warning here because the Bundle getter has already warned about a missing or
            // failed bundle.
            if (bundle == null) return null;
            try
            {
                UnityEngine.GameObject go = bundle.LoadAsset<UnityEngine.GameObject>(assetPath);
                // Misses are not cached, so each call retries LoadAsset; the path-keyed warning
                // keeps the log to one line per path.
                if (go == null) { WarnOnce("prefab:" + assetPath, "Norse bundle asset not found: " + assetPath); return null; }
                PrefabCache[assetPath] = go;
                return go;
            }
            catch (Exception e) { WarnOnce("prefab:" + assetPath, "Norse bundle prefab failed (" + assetPath + "): " + e.Message); return null; }
        }

        /// <summary>
        /// Mirrors LoadPrefab with its own cache and "clip:" warning keys, so one path can be tried
        /// as both kinds of asset.
        /// </summary>
        internal static UnityEngine.AudioClip LoadClip(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            if (ClipCache.TryGetValue(assetPath, out UnityEngine.AudioClip cached) && cached != null) return cached;

            UnityEngine.AssetBundle bundle = Bundle;
            if (bundle == null) return null;
            try
            {
                UnityEngine.AudioClip clip = bundle.LoadAsset<UnityEngine.AudioClip>(assetPath);
                if (clip == null) { WarnOnce("clip:" + assetPath, "Norse bundle audio not found: " + assetPath); return null; }
                ClipCache[assetPath] = clip;
                return clip;
            }
            catch (Exception e) { WarnOnce("clip:" + assetPath, "Norse bundle audio failed (" + assetPath + "): " + e.Message); return null; }
        }

        // Releases the shared AssetBundle (keeping already loaded objects alive) so the
        // next access re-reads the file from disk. The prefab and clip caches are cleared.
        internal static void Unload()
        {
            // Unload(false) frees the bundle's file data but keeps loaded assets, so spawned
            // instances keep working.
            try { _bundle?.Unload(false); }
            catch (Exception e) { CalvoDexPlugin.Log?.LogWarning("Norse bundle unload failed: " + e.Message); }
            _bundle = null;
            // Clearing the flag lets the next Bundle access retry the file, even after an earlier
            // failure. Warnings is not cleared, so a repeated failure stays silent.
            _loadAttempted = false;
            PrefabCache.Clear();
            ClipCache.Clear();
        }

        internal static void WarnOnce(string key, string message)
        {
            // HashSet.Add returns false for a key already seen, which suppresses the repeat.
            if (Warnings.Add(key)) CalvoDexPlugin.Log?.LogWarning(message);
        }

        // The shared AssetBundle: loaded once and kept until Unload. Unity refuses a
        // second LoadFromFile of the same bundle while it is loaded, so every caller
        // reads assets out of this one object.
        private static UnityEngine.AssetBundle Bundle
        {
            get
            {
                // The flag is set before loading, so a missing or broken bundle is tried only once
                // and stays null until Unload.
                if (_loadAttempted) return _bundle;
                _loadAttempted = true;
                string path = BundlePath;
                if (!System.IO.File.Exists(path))
                { WarnOnce("bundle:missing", "Norse FX bundle missing: " + path); return null; }
                try
                {
                    _bundle = UnityEngine.AssetBundle.LoadFromFile(path);
                    if (_bundle == null) WarnOnce("bundle:load", "Norse FX bundle could not be loaded: " + path);
                    else CalvoDexPlugin.Log?.LogInfo("Norse FX bundle loaded: " + path);
                }
                catch (Exception e) { WarnOnce("bundle:load", "Norse FX bundle load failed (" + path + "): " + e.Message); }
                return _bundle;
            }
        }

        private static readonly System.Collections.Generic.Dictionary<string, UnityEngine.GameObject> PrefabCache =
            new System.Collections.Generic.Dictionary<string, UnityEngine.GameObject>();
        private static readonly System.Collections.Generic.Dictionary<string, UnityEngine.AudioClip> ClipCache =
            new System.Collections.Generic.Dictionary<string, UnityEngine.AudioClip>();
        private static readonly System.Collections.Generic.HashSet<string> Warnings =
            new System.Collections.Generic.HashSet<string>();
    }

    // Spawns catalog effects by id. Every call returns null (or false) when the FX are
    // disabled, the catalog is empty, the bundle is unavailable or the id is unknown.
    internal static class NorseFxService
    {
        /// <summary>
        /// A config entry that is not yet bound counts as enabled. Short-circuiting means the
        /// bundle is never loaded while FX are disabled or the catalog is empty.
        /// </summary>
        internal static bool IsAvailable =>
            (CalvoDexPlugin.EnableNorseFx?.Value ?? true) && NorseFxCatalog.Count > 0 && NorseFxResolver.IsAvailable;

        internal static bool HasEffect(string id)
            => IsAvailable && NorseFxCatalog.TryGet(id, out _);

        internal static UnityEngine.GameObject SpawnVfx(
            string id,
            UnityEngine.Vector3 position,
            UnityEngine.Quaternion rotation,
            UnityEngine.Transform parent = null,
            float? lifetime = null,
            float scale = 1f)
        {
            if (!IsAvailable || !NorseFxCatalog.TryGet(id, out NorseFxEntry entry) || !entry.HasVfx) return null;
            UnityEngine.GameObject prefab = NorseFxResolver.LoadPrefab(entry.PrefabPath);
            if (prefab == null) return null;
            try
            {
                UnityEngine.GameObject go = parent != null
                    ? UnityEngine.Object.Instantiate(prefab, position, rotation, parent)
                    : UnityEngine.Object.Instantiate(prefab, position, rotation);
                // Uniform scale override of the spawned visual.
                if (!UnityEngine.Mathf.Approximately(scale, 1f)) go.transform.localScale *= scale;
                // An explicit lifetime wins even when it is zero. For example, passing 0 keeps the
                // instance alive although the entry says 5.
                float life = lifetime ?? entry.Lifetime;
                if (life > 0f) UnityEngine.Object.Destroy(go, life);
                return go;
            }
            catch (Exception e) { NorseFxResolver.WarnOnce("spawn:" + id, "Norse VFX spawn failed (" + id + "): " + e.Message); return null; }
        }

        internal static UnityEngine.GameObject PlaySfx(string id, UnityEngine.Vector3 position,
                                                       UnityEngine.Transform parent = null)
        {
            if (!IsAvailable || !NorseFxCatalog.TryGet(id, out NorseFxEntry entry) || !entry.HasSfx) return null;
            UnityEngine.AudioClip clip = NorseFxResolver.LoadClip(entry.SfxPath);
            if (clip == null) return null;
            UnityEngine.GameObject go = null;
            try
            {
                go = new UnityEngine.GameObject("Obdator_NorseSfx_" + id);
                // A null parent leaves the object at the scene root. The world position is set
                // afterwards, so the spawn point does not depend on the parent's transform.
                go.transform.SetParent(parent, false);
                go.transform.position = position;
                UnityEngine.AudioSource src = go.AddComponent<UnityEngine.AudioSource>();
                src.clip = clip;
                // A blend of 1 makes the sound fully 3D, so the distance settings apply.
                src.spatialBlend = 1f;
                src.rolloffMode = UnityEngine.AudioRolloffMode.Logarithmic;
                src.minDistance = entry.MinDistance;
                src.maxDistance = entry.MaxDistance;
                src.volume = entry.Volume;
                src.loop = entry.Loop;
                src.playOnAwake = false;
                src.Play();
                // Optional start offset into the clip. 0 = natural start.
                if (entry.SfxStartTime > 0f && entry.SfxStartTime < clip.length) src.time = entry.SfxStartTime;
                // The delay is the full clip length plus 0.1 s regardless of the start offset. A 2
                // second clip's object is removed after 2.1 s.
                if (!entry.Loop) UnityEngine.Object.Destroy(go, clip.length + 0.1f);
                return go;
            }
            catch (Exception e)
            {
                // Keyed by id, so a failing effect logs once however often it is requested.
                NorseFxResolver.WarnOnce("sfx:" + id, "Norse SFX spawn failed (" + id + "): " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Works on VFX and SFX handles alike. It uses the game's ZNetScene destroy when a scene
        /// instance exists, otherwise Unity's deferred Destroy. True means the call did not throw,
        /// not that the object is already gone.
        /// </summary>
        internal static bool Stop(UnityEngine.GameObject handle)
        {
            if (handle == null) return false;
            try
            {
                if (ZNetScene.instance != null) ZNetScene.instance.Destroy(handle);
                else UnityEngine.Object.Destroy(handle);
                return true;
            }
            catch (Exception e) { NorseFxResolver.WarnOnce("stop", "Norse effect stop failed: " + e.Message); return false; }
        }
    }
}
