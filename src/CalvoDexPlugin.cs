/*
 * Loads the plugin, binds its settings and installs the Harmony patches that add elemental strikes
 * to the Wind Impulse dash. Awake builds every config entry first, migrates old values, caches the
 * parsed menu key and selected element, then registers the rings, creates the client-only menu and
 * HUD and patches the game. Those patches reach back into TrySpawnElementStrike and
 * DamageEnemiesAt, which turn the selected element, the equipped ring and the Elemental Magic
 * skill into visuals and area damage. A file watcher only raises a flag from its worker thread,
 * and Update performs the debounced reload on the main thread, refreshing the same cached values
 * Awake set.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using MT.Magia;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace CalvoDex
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    // Magia is hard: the patch target (MT.Magia.WindImpulseVfx.Spawn) must exist.
    [BepInDependency("mushokutensei.magia", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("randyknapp.mods.epicloot", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("shudnal.ExtraSlots", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("shudnal.ExtraSlotsCustomSlots", BepInDependency.DependencyFlags.SoftDependency)]
    public class CalvoDexPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "odin.obdator.raja.mods";
        public const string PluginName = "CalvoDex";
        public const string PluginVersion = "1.3.4";
        /// <summary>
        /// A ring of at least this quality makes a staff cast deal damage around the player with
        /// LandingRadius instead of the small strike Radius; the Mk-I jump never uses this wider
        /// area.
        /// </summary>
        private const int CastLandingDamageMinQuality = 3;

        /// <summary>
        /// Bound once in Awake and read statically by the patches, the HUD and the landing effects,
        /// so everything else depends on Awake having run first.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> Mode;
        internal static ConfigEntry<float> Duration;
        internal static ConfigEntry<float> Radius;
        internal static ConfigEntry<float> Height;
        internal static ConfigEntry<string> ColorHex;
        internal static ConfigEntry<bool> AffectMk1Jump;
        internal static ConfigEntry<bool> Damage;
        internal static ConfigEntry<float> DamageMin;
        internal static ConfigEntry<float> DamageMax;
        internal static ConfigEntry<bool> SyncToOthers;
        internal static ConfigEntry<string> MenuKey;
        internal static ConfigEntry<string> SelectedElement;
        internal static ConfigEntry<float> RingDamageBonus;
        internal static ConfigEntry<float> RingDamageBonusPerLevel;
        internal static ConfigEntry<bool> EnableSecondTrinketSlot;
        internal static ConfigEntry<bool> EnableStaffFreeWindImpulse;
        internal static ConfigEntry<string> StaffFreeCastKey;
        internal static ConfigEntry<bool> EnableNorseFx;
        internal static ConfigEntry<bool> LandingBoom;
        internal static ConfigEntry<float> LandingHeight;
        internal static ConfigEntry<float> LandingRadius;
        internal static ConfigEntry<bool> LandingThunder;
        internal static ConfigEntry<float> LandingThunderHeight;
        internal static ConfigEntry<float> LandingThunderRadius;
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static CalvoDexPlugin Instance;
        /// <summary>
        /// These strings feed the MenuKey dropdown and must parse as KeyCode names, because
        /// RefreshMenuKeyCode falls back to Semicolon for any value it cannot parse.
        /// </summary>
        private static readonly string[] MenuKeyPresets =
        {
            "Semicolon", "F7", "F8", "F9", "F10",
            "B", "N", "J", "K", "L", "LeftBracket", "RightBracket", "Minus", "Equals", "BackQuote", "Quote"
        };
        /// <summary>
        /// Entries with a modifier such as "Alt+F" cannot parse as a single KeyCode, so
        /// MigrateStaffFreeCastKey only ever inspects the plain single-key entries.
        /// </summary>
        private static readonly string[] StaffFreeCastKeyPresets =
        {
            "Alt+E", "Alt+R", "Alt+F", "Alt+Q", "Alt+T", "Alt+G", "Alt+V", "Alt+C", "E", "R", "F", "Q", "T", "G", "V", "C"
        };
        /// <summary>
        /// Cached parse of MenuKey, so the per-frame key check never has to parse a string; it is
        /// refreshed on startup, on SettingChanged and after a hot reload.
        /// </summary>
        internal static KeyCode MenuKeyCode = KeyCode.Semicolon;

        /// <summary>
        /// True in batch mode or when there is no graphics device; in that case key handling, the
        /// menu, the HUD and the camera and cursor patches are all skipped.
        /// </summary>
        internal static bool IsHeadless { get; private set; }
        private HarmonyLib.Harmony _harmony;
        private System.IO.FileSystemWatcher _configWatcher;
        /// <summary>
        /// Written by the watcher's worker thread and read by Update on the main thread, so it is
        /// volatile so each side sees the other's writes.
        /// </summary>
        private volatile bool _pendingReload;
        /// <summary>
        /// Seconds left before the reload runs; zero or less means nothing is scheduled.
        /// </summary>
        private float _reloadDelay;

        private void Awake()
        {
            Instance = this;
            Log = this.Logger;
            IsHeadless = Application.isBatchMode || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null;

            Enabled = Config.Bind("General", "Enabled", true, "Add or replace an elemental VFX on the Wind Impulse / Wind Boost dash.");
            Mode = Config.Bind("General", "Mode", "Add", new ConfigDescription(
                "Add = keep the wind VFX and overlay the selected element. Replace = selected element only when its ring is equipped. Staff-free casts always use the Obdator VFX.",
                new AcceptableValueList<string>("Add", "Replace")));
            Duration = Config.Bind("General", "Duration", 1.50f, "Lifetime of the single elemental strike VFX in seconds.");
            Radius = Config.Bind("General", "Radius", 0.5f, "Blast radius for the strike visuals and damage.");
            Height = Config.Bind("General", "Height", 1.8f, "Elemental VFX height factor.");
            ColorHex = Config.Bind("General", "Color", "59BFFF", "Lightning tint as hex RRGGBB. Other elements use their own tint.");
            AffectMk1Jump = Config.Bind("General", "AffectMk1Jump", false, "Also trigger the strike (and damage) on the Mk-I armor jump (which shares the same VFX call).");
            Damage = Config.Bind("General", "Damage", true, "Deal elemental damage to hostile enemies only (never to you, other players, tames or NPCs).");
            DamageMin = Config.Bind("General", "DamageMin", 8.0f, "Elemental damage at Elemental Magic skill level 0.");
            DamageMax = Config.Bind("General", "DamageMax", 60.0f, "Elemental damage at Elemental Magic skill level 100.");
            SyncToOthers = Config.Bind("General", "SyncToOthers", true, "Broadcast the strike to every player in range (client-side RPC). Off = only you see it.");
            MenuKey = Config.Bind("General", "MenuKey", "Semicolon", new BepInEx.Configuration.ConfigDescription("Key that toggles the element class menu (preset dropdown).", new BepInEx.Configuration.AcceptableValueList<string>(MenuKeyPresets)));
            SelectedElement = Config.Bind("General", "SelectedElement", "Foudre", new BepInEx.Configuration.ConfigDescription("Selected element class (persisted).", new BepInEx.Configuration.AcceptableValueList<string>("Foudre", "Roche", "Feu", "Poison", "Glace")));
            RingDamageBonus = Config.Bind("Rings", "DamageBonus", 0.15f,
                new BepInEx.Configuration.ConfigDescription("Damage bonus applied when the matching Obdator ring is equipped. 0.15 = +15%.", new BepInEx.Configuration.AcceptableValueRange<float>(0.0f, 1.0f)));
            RingDamageBonusPerLevel = Config.Bind("Rings", "DamageBonusPerLevel", 0.15f,
                new BepInEx.Configuration.ConfigDescription("Additional damage bonus per ring quality above 1. 0.15 = +15% per level; quality 4 gives +60% total.", new BepInEx.Configuration.AcceptableValueRange<float>(0.0f, 0.5f)));
            EnableSecondTrinketSlot = Config.Bind("Rings", "SecondTrinketSlot", true,
                "Enable a second trinket slot through ExtraSlotsCustomSlots. Set ExtraSlotsCustomSlots custom slot 1 Enabled=true.");
            EnableStaffFreeWindImpulse = Config.Bind("Rings", "StaffFreeWindImpulse", true,
                "Cast Wind Impulse without a staff using any Obdator ring quality. Own charge/jump system with free movement and no charge animation.");
            StaffFreeCastKey = Config.Bind("Rings", "StaffFreeCastKey", "Alt+F", new BepInEx.Configuration.ConfigDescription(
                "Shortcut for staff-free Wind Impulse. Alt+F keeps plain F free for MT Toki Step.",
                new BepInEx.Configuration.AcceptableValueList<string>(StaffFreeCastKeyPresets)));
            LandingBoom = Config.Bind("General", "LandingBoom", true, "Spawn an elemental landing impact when landing after a fall (requires the matching ring; non-Lightning impacts have no light flash).");
            LandingHeight = Config.Bind("General", "LandingHeight", 10.0f,
                new BepInEx.Configuration.ConfigDescription("Minimum fall height for the landing impact, meters. Vanilla fall damage: 10 m ~= 37.5, 20 m = 100.", new BepInEx.Configuration.AcceptableValueRange<float>(4.0f, 50.0f)));
            LandingRadius = Config.Bind("General", "LandingRadius", 4.0f,
                new BepInEx.Configuration.ConfigDescription("Elemental landing and q3/q4 cast damage radius, meters. Damage uses DamageMin/DamageMax, the ElementalMagic skill and the ring bonus.", new BepInEx.Configuration.AcceptableValueRange<float>(1.0f, 10.0f)));
            LandingThunder = Config.Bind("General", "LandingThunder", true, "Spawn the high-fall lightning VFX on landing from a higher fall (Lightning class only).");
            LandingThunderHeight = Config.Bind("General", "LandingThunderHeight", 20.0f,
                new BepInEx.Configuration.ConfigDescription("Minimum fall height for the high-fall lightning VFX and damage, meters. Effective threshold is at least LandingHeight.", new BepInEx.Configuration.AcceptableValueRange<float>(10.0f, 80.0f)));
            LandingThunderRadius = Config.Bind("General", "LandingThunderRadius", 4.0f,
                new BepInEx.Configuration.ConfigDescription("High-fall lightning damage radius, meters. Damage uses DamageMin/DamageMax and the ElementalMagic skill.", new BepInEx.Configuration.AcceptableValueRange<float>(1.0f, 10.0f)));

            // Runs before RefreshSelectedElement so that an old Vent/Wind value is rewritten
            // before it is parsed into ElementRegistry.Current.
            MigrateSelectedElement();
            if (!IsHeadless)
            {
                // Only a client has input to conflict with, so the key migration is skipped on a
                // headless server.
                MigrateStaffFreeCastKey();
            }

            RefreshMenuKeyCode();

            RefreshSelectedElement();
            // Changes made through a config manager apply at once; the file watcher path refreshes
            // the same values by hand after Config.Reload.
            MenuKey.SettingChanged += (_, __) => RefreshMenuKeyCode();
            SelectedElement.SettingChanged += (_, __) => RefreshSelectedElement();

            // Ring registration happens before the registry check and before any patch that asks
            // ObdatorRings whether a ring is equipped.
            ObdatorRings.Register();
            ValidateElementRegistry();
            // The Norse FX section is bound only when the catalog has entries, so EnableNorseFx
            // stays null otherwise.
            if (CalvoDex.NorseFx.NorseFxCatalog.Count > 0)
            {
                EnableNorseFx = Config.Bind("Norse FX", "Enabled", true, "Use the selected VFX/SFX from the local norsefx.bundle. Vanilla fallback when the bundle is missing.");
            }
            SetupConfigWatcher();
            if (!IsHeadless)
            {
                CreateElementMenu();
                CreateWindChargeHud();
            }

            _harmony = new HarmonyLib.Harmony(PluginGuid);
            // All patches share one try block, so an exception from any of them stops the ones
            // after it and is logged as a single error.
            try
            {
                _harmony.PatchAll(typeof(WindImpulsePatch));
                _harmony.PatchAll(typeof(ZNetAwakePatch));
                _harmony.PatchAll(typeof(LandingBoomPatch));
                SecondTrinketSlot.Apply(_harmony);
                if (!IsHeadless)
                {
                    _harmony.PatchAll(typeof(CursorCapturePatch));
                    _harmony.PatchAll(typeof(CameraLookPatch));
                    StaffFreeWindImpulse.Initialize(_harmony);
                }
                Log.LogInfo("CalvoDex loaded: patched WindImpulseVfx.Spawn (Mode=" + Mode.Value
                    + ", rings + elemental VFX), landing effects"
                    + (IsHeadless ? "; headless server mode (client input/UI disabled)." : " and staff-free Wind Impulse (own charge/jump)."));
            }
            catch (Exception ex)
            {
                Log.LogError("Could not install Harmony patches: " + ex);
            }

            if (CalvoDex.NorseFx.NorseFxCatalog.Count > 0)
            {
                Log.LogInfo("Norse FX module: " + CalvoDex.NorseFx.NorseFxCatalog.Count + " selected effect(s), bundle "
                    + (CalvoDex.NorseFx.NorseFxResolver.BundlePresent ? "found." : "missing (vanilla fallback)."));
            }
        }

        /// <summary>
        /// The host object survives scene loads, so the menu component is created only once per
        /// session; a failure is logged and the plugin keeps loading.
        /// </summary>
        private static void CreateElementMenu()
        {
            try
            {
                var host = new GameObject("Obdator_ElementMenuHost");
                DontDestroyOnLoad(host);
                host.AddComponent<ElementSelectorUi>();
            }
            catch (Exception ex)
            {
                Log.LogError("Could not create the element menu: " + ex);
            }
        }

        private static void CreateWindChargeHud()
        {
            try
            {
                var host = new GameObject("Obdator_WindChargeHud");
                DontDestroyOnLoad(host);
                host.AddComponent<WindChargeHud>();
            }
            catch (Exception ex)
            {
                Log.LogError("Could not create the Wind Impulse charge HUD: " + ex);
            }
        }

        /// <summary>
        /// Always false on a headless server, so callers never need to check for a graphics device
        /// themselves.
        /// </summary>
        internal static bool IsMenuKeyDown() => !IsHeadless && Input.GetKeyDown(MenuKeyCode);

        private static void RefreshMenuKeyCode()
        {
            KeyCode code;
            // Case-insensitive parse, so "f7" and "F7" both work. A null entry or an unknown name
            // falls back to Semicolon instead of leaving the previous key in place.
            MenuKeyCode = MenuKey != null && System.Enum.TryParse<KeyCode>(MenuKey.Value, true, out code)
                ? code
                : KeyCode.Semicolon;
        }

        private static void RefreshSelectedElement()
        {
            // Stores the parsed element globally, so strike and landing code read
            // ElementRegistry.Current and never the raw string.
            ElementRegistry.Current = ElementRegistry.Parse(SelectedElement.Value);
        }

        private static void MigrateSelectedElement()
        {
            string value = SelectedElement.Value;
            // Only "Vent" or "Wind", in any letter case, is rewritten to "Roche"; every other
            // value is left untouched.
            if (!string.Equals(value, "Vent", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(value, "Wind", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            SelectedElement.Value = "Roche";
            Log.LogInfo("Migrated SelectedElement from Vent/Wind to Roche.");
        }

        /// <summary>
        /// Moves the staff-free cast key off a plain F, or off whatever key MT's Toki Step (Paso)
        /// uses, and saves the file at once so the change persists. Nothing happens when the
        /// feature is off, when the value does not parse as a single KeyCode (any Alt+
        /// combination), or when the key is None. Errors are reduced to a warning because the MT
        /// key lookup may throw.
        /// </summary>
        private void MigrateStaffFreeCastKey()
        {
            try
            {
                if (!EnableStaffFreeWindImpulse.Value)
                {
                    return;
                }

                KeyCode code;
                if (!System.Enum.TryParse<KeyCode>(StaffFreeCastKey.Value, true, out code) || code == KeyCode.None)
                {
                    return;
                }

                bool conflictsWithMt = code == KeyCode.F || (MT.Core.MTKeys.Paso != null && code == MT.Core.MTKeys.Paso.Value);
                if (!conflictsWithMt)
                {
                    return;
                }

                StaffFreeCastKey.Value = "Alt+F";
                Config.Save();
                Log.LogWarning("StaffFreeCastKey " + code + " conflicts with MT Toki Step; migrated to Alt+F.");
            }
            catch (Exception ex)
            {
                Log.LogWarning("Could not migrate StaffFreeCastKey: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks that each entry's Id, cast to int, equals its array index, for example All[2].Id
        /// must be 2. A mismatch is only logged; nothing is reordered.
        /// </summary>
        private static void ValidateElementRegistry()
        {
            for (int i = 0; i < ElementRegistry.All.Length; i++)
            {
                if ((int)ElementRegistry.All[i].Id != i)
                {
                    Log.LogError("Element registry order mismatch at index " + i + ": " + ElementRegistry.All[i].Id);
                }
            }
        }

        /// <summary>
        /// The watcher covers only the plugin's own config file, and it also listens for Created
        /// and Renamed because editors often save by writing a new file and swapping it in.
        /// </summary>
        private void SetupConfigWatcher()
        {
            // Debounced hot-reload: FileSystemWatcher fires from a worker thread,
            // Config.Reload must run on the main thread.
            try
            {
                string path = Config.ConfigFilePath;
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                _configWatcher = new System.IO.FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                _configWatcher.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.Size
                    | System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.CreationTime;
                _configWatcher.Changed += OnConfigFileChanged;
                _configWatcher.Created += OnConfigFileChanged;
                _configWatcher.Renamed += OnConfigFileChanged;
                _configWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Log.LogWarning("Config hot-reload unavailable: " + ex.Message);
            }
        }

        /// <summary>
        /// Only sets the flag; no config or Unity work is done on the watcher thread.
        /// </summary>
        private void OnConfigFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            _pendingReload = true;
        }

        /// <summary>
        /// Debounce: each new file event re-arms a 0.35 s wait measured in unscaled time, so pauses
        /// and time scale don't stall it. A burst of writes therefore produces one reload about
        /// 0.35 s after the last event. The frame that sees the flag only arms the timer and
        /// returns; later frames count it down.
        /// </summary>
        private void Update()
        {
            if (_pendingReload)
            {
                _pendingReload = false;
                _reloadDelay = 0.35f;
                return;
            }

            if (_reloadDelay <= 0.0f)
            {
                return;
            }

            _reloadDelay -= Time.unscaledDeltaTime;
            if (_reloadDelay > 0.0f)
            {
                return;
            }

            try
            {
                // Reloading does not raise SettingChanged for these cached values, so both refresh
                // calls are repeated here.
                Config.Reload();
                RefreshMenuKeyCode();
                RefreshSelectedElement();
                Log.LogInfo("Config hot-reloaded (MenuKey=" + MenuKey.Value + ").");
            }
            catch (Exception ex)
            {
                Log.LogWarning("Config reload failed: " + ex.Message);
            }
        }

        private void OnDestroy()
        {
            // The effect bundle is unloaded before the watcher is stopped; the watcher is also
            // disposed and nulled so no event arrives after the plugin is gone.
            CalvoDex.NorseFx.NorseFxResolver.Unload();
            if (_configWatcher == null)
            {
                return;
            }

            _configWatcher.EnableRaisingEvents = false;
            _configWatcher.Dispose();
            _configWatcher = null;
        }

        /// <summary>
        /// Entry point for the dash patch. It returns true once the strike has been broadcast, even
        /// when damage is turned off. It returns false for a null player, when the plugin is
        /// disabled, for a Mk-I jump that is not allowed, for an unimplemented element, when the
        /// matching ring is not worn, or when anything throws (the error is logged).
        /// </summary>
        internal static bool TrySpawnElementStrike(Player player)
        {
            if (player == null)
            {
                return false;
            }

            if (!Enabled.Value)
            {
                return false;
            }

            bool mk1 = IsFromMk1Jump();
            if (!AffectMk1Jump.Value && mk1)
            {
                return false;
            }

            try
            {
                var element = ElementRegistry.Current;
                var def = ElementRegistry.Get(element);
                if (!def.Implemented || !ObdatorRings.IsEquipped(player, element))
                {
                    return false;
                }

                // Only Lightning takes its tint from the Color setting; every other element uses
                // the tint from its own definition.
                Color tint = element == Element.Lightning ? ParseColor(ColorHex.Value) : def.Tint;
                // The visuals are broadcast before any damage is dealt, so a failure while dealing
                // damage still leaves the strike visible.
                RpcSync.Broadcast(element, player.transform.position, Duration.Value, Radius.Value, Height.Value, tint);

                if (Damage.Value)
                {
                    // Example: a quality 3 ring on a normal cast damages within LandingRadius, 4 m
                    // by default. A quality 2 ring, or any Mk-I jump, uses Radius, 0.5 m by
                    // default.
                    bool castLandingDamage = !mk1 && ObdatorRings.GetEquippedQuality(player, element) >= CastLandingDamageMinQuality;
                    if (castLandingDamage)
                    {
                        DamageEnemiesAt(player, player.transform.position, LandingRadius.Value, element);
                    }
                    else
                    {
                        DamageEnemies(player, Radius.Value, element);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.LogError("TrySpawnElementStrike failed: " + ex);
                return false;
            }
        }

        private static void DamageEnemies(Player player, float radius, Element element)
        {
            DamageEnemiesAt(player, player.transform.position, radius, element);
        }

        /// <summary>
        /// Also called directly by the landing code. Without the matching ring it does nothing at
        /// all. Damage is a linear blend over skill 0 to 100. With the default 8 to 60 and skill
        /// 50, that gives Lerp(8, 60, 0.5) = 34 before the ring multiplier. Skills above 100 are
        /// clamped to the maximum.
        /// </summary>
        internal static void DamageEnemiesAt(Player player, Vector3 center, float radius, Element element)
        {
            if (player == null || !ObdatorRings.IsEquipped(player, element))
            {
                return;
            }

            var def = ElementRegistry.Get(element);
            float skill = player.GetSkillLevel(Skills.SkillType.ElementalMagic);
            float damage = Mathf.Lerp(DamageMin.Value, DamageMax.Value, Mathf.Clamp01(skill / 100.0f));
            damage *= ObdatorRings.GetDamageMultiplier(player, element);
            // Distances are compared squared to avoid a square root. With radius 4 the limit is
            // 16, so a target offset by (3, 0, 3), squared distance 18, is skipped.
            float radiusSqr = radius * radius;

            // The loop runs over a copy, so characters added or removed while c.Damage runs cannot
            // disturb it.
            foreach (Character c in new System.Collections.Generic.List<Character>(Character.GetAllCharacters()))
            {
                    // The player, other players, tames, traders and dead characters are never hit;
                    // BaseAI.IsEnemy then removes anything the player does not count as an enemy.
                    if (c == null || c == player || c.IsDead() || c.IsPlayer() || c.IsTamed()
                        || c.GetComponent<Trader>() != null)
                    {
                        continue;
                    }

                    if (!BaseAI.IsEnemy(player, c))
                    {
                        continue;
                    }

                    Vector3 delta = c.transform.position - center;
                    if (delta.sqrMagnitude > radiusSqr)
                    {
                        continue;
                    }

                    var hit = new HitData();
                    // The whole amount goes into one damage type chosen by the element definition;
                    // any type not listed here is treated as lightning.
                    switch (def.Damage)
                    {
                        case ElementDamage.Blunt:
                            hit.m_damage.m_blunt = damage;
                            break;
                        case ElementDamage.Fire:
                            hit.m_damage.m_fire = damage;
                            break;
                        case ElementDamage.Poison:
                            hit.m_damage.m_poison = damage;
                            break;
                        case ElementDamage.Frost:
                            hit.m_damage.m_frost = damage;
                            break;
                        default:
                            hit.m_damage.m_lightning = damage;
                            break;
                    }
                    hit.m_staggerMultiplier = def.StaggerMultiplier;
                    hit.m_point = c.GetCenterPoint();
                    // The hit direction points from the blast centre out to the target; when the
                    // two coincide the normalized vector is zero.
                    hit.m_dir = delta.normalized;
                    hit.m_skill = Skills.SkillType.ElementalMagic;
                    hit.m_skillLevel = skill;
                    hit.SetAttacker(player);
                    c.Damage(hit);
            }
        }

        /// <summary>
        /// Decides where the call came from by walking the current stack for a frame whose
        /// declaring type is named Mk1SaltoPatch. Any exception during the walk counts as not Mk-I.
        /// </summary>
        private static bool IsFromMk1Jump()
        {
            try
            {
                var trace = new System.Diagnostics.StackTrace(false);
                for (int i = 0; i < trace.FrameCount; i++)
                {
                    var method = trace.GetFrame(i)?.GetMethod();
                    var type = method?.DeclaringType;
                    if (type != null && type.Name == "Mk1SaltoPatch")
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Reads an RRGGBB string with an optional leading '#'; for example "FF8000" becomes (1,
        /// about 0.502, 0, 1). A null or empty value uses the default hex. A string that is too
        /// short or not hex throws inside the try and returns the fixed colour below.
        /// </summary>
        internal static Color ParseColor(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                hex = "59BFFF";
            }
            hex = hex.TrimStart('#');
            try
            {
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                return new Color(r / 255.0f, g / 255.0f, b / 255.0f, 1.0f);
            }
            catch
            {
                return new Color(0.35f, 0.75f, 1.0f, 1.0f);
            }
        }
    }
}
