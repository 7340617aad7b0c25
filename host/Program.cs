// The example host: plays the game's and the loader's part for CalvoDex, driven by a script of commands, and
// prints what the plugin did after each one. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CalvoDex;
using Jotunn.Managers;
using MT.Core.Habilidades;
using MT.Magia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalvoDexHost
{
    /// <summary>
    /// Keeps what lasts between script commands in static fields: the player, the objects and hits
    /// already printed, the value last noted for each watched quantity, and the HUD bar readings
    /// that Frame gathers and Report prints and resets.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Seconds of simulated time per frame; Frames turns a duration into a frame count with it,
        /// so 0.5 seconds runs 25 frames.
        /// </summary>
        private const float FrameTime = 0.02f;

        /// <summary>
        /// Effect prefabs put into ZNetScene at start; any name given with --without is left out,
        /// so a script can run with some of them absent.
        /// </summary>
        private static readonly string[] GamePrefabs =
        {
            "fx_Lightning", "lightningAOE", "fx_chainlightning_hit", "vfx_RockHit", "vfx_stonegolem_attack_hit",
            "vfx_RockDestroyed_large", "vfx_RockDestroyed", "fireball_explosion", "fx_fireball_explosion", "fx_groundfire",
            "fx_burning", "fx_sword_fire_hit", "vfx_BombBlob_explode_poison", "vfx_BombBlob_explode_poisonelite", "vfx_Poison",
            "vfx_poisonarrow_hit", "vfx_BombBlob_explode_frost", "FenringIceNova_aoe", "vfx_FrostOrbs", "vfx_Frost",
            "fx_iceshard_hit", "vfx_frostarrow_hit", "vfx_blob_frost_hit", "vfx_sledge_iron_hit", "sfx_sledge_iron_hit"
        };

        /// <summary>
        /// Checked by stable hash at each report; only the ones the player has go into the
        /// "statuses" value.
        /// </summary>
        private static readonly string[] KnownStatuses = { "MT_ImpulsoViento", "MT_ImpulsoCarrera" };

        /// <summary>
        /// Folder that holds the BepInEx folder and so the config folder; a new empty temporary
        /// folder when --root is not given.
        /// </summary>
        private static string _root;
        private static Player _player;
        /// <summary>
        /// Top-level created objects already printed; Report adds each the first time it sees it,
        /// and StartGame fills it with the setup objects so they are never printed.
        /// </summary>
        private static readonly HashSet<GameObject> Reported = new HashSet<GameObject>();
        /// <summary>
        /// For each character, how many entries of its m_hits have been printed; Report prints only
        /// the hits past this count.
        /// </summary>
        private static readonly Dictionary<Character, int> HitsSeen = new Dictionary<Character, int>();
        private static readonly Dictionary<string, string> Last = new Dictionary<string, string>();
        /// <summary>
        /// Largest HUD bar fill fraction since the last report; -1 means no bar seen, and Report
        /// sets it to 0 while the bar is still shown.
        /// </summary>
        private static float _hudPeak = -1f;
        /// <summary>
        /// Cap tick position as a fraction of the bar width, from the latest frame that drew the
        /// bar.
        /// </summary>
        private static string _hudCap;
        private static bool _hudShown;

        /// <summary>
        /// Returns 2 with a usage line when no script is named, else 0 once every script line has
        /// run; the game is set up once, before the first command.
        /// </summary>
        public static int Main(string[] args)
        {
            var without = new List<string>();
            bool extraSlots = true;
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // Flags that take a value read the next argument and step i past it.
                    case "--root": _root = args[++i]; break;
                    case "--batchmode": Application.isBatchMode = true; break;
                    case "--without": without.Add(args[++i]); break;
                    case "--no-extraslots": extraSlots = false; break;
                    // Any other argument is the script path, or "-" for standard input; a later
                    // one replaces an earlier one.
                    default: script = args[i]; break;
                }
            }
            if (script == null)
            {
                Say("usage: host [--root DIR] [--batchmode] [--without NAME]... [--no-extraslots] SCRIPT|-");
                return 2;
            }
            // Standard input is split on '\n' only; a trailing '\r' is removed by the Trim in the
            // loop below.
            string[] lines = script == "-" ? System.Console.In.ReadToEnd().Split('\n') : File.ReadAllLines(script);

            // The root must be set before the plugins load, since each plugin's base constructor
            // builds its config path from Paths.ConfigPath; a given --root keeps the config files
            // between runs.
            _root ??= Directory.CreateTempSubdirectory("calvodex-").FullName;
            // Config files thus live in ROOT/BepInEx/config, the folder EditConfig edits.
            Paths.BepInExRootPath = Path.Combine(_root, "BepInEx");
            StartGame(without, extraSlots);
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // Each command is echoed, run and followed by a report, so what prints after an
                // echoed line is what that command caused.
                Say("> " + line);
                Run(Tokens(line));
                Report();
            }

            EngineLoop.Quit();
            // The plugin's private _configWatcher is read by reflection from the instance the
            // chainloader recorded; null prints as "stopped".
            var watcher = typeof(CalvoDexPlugin).GetField("_configWatcher", BindingFlags.Instance | BindingFlags.NonPublic);
            Say("quit: " + EngineLoop.Scene.Count + " object(s) left, " + AssetBundle.GetAllLoadedAssetBundles().Count()
                + " bundle(s) loaded, config watcher " + (watcher.GetValue(Chainloader.PluginInfos[CalvoDexPlugin.PluginGuid].Instance) == null ? "stopped" : "running"));
            return 0;
        }

        private static void Say(string text) => System.Console.WriteLine(text);

        /// <summary>
        /// At most two decimals in the invariant culture, trailing zeros dropped: 2f gives "2",
        /// 0.3f gives "0.3".
        /// </summary>
        private static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Color32 makes each channel 0 to 255; red, green and blue print as two hex digits each
        /// and alpha is dropped, so opaque red gives "FF0000".
        /// </summary>
        private static string Hex(Color c) => ((Color32)c).r.ToString("X2") + ((Color32)c).g.ToString("X2") + ((Color32)c).b.ToString("X2");

        /// <summary>
        /// Order matters: SilverRing is registered before any plugin loads, CalvoDex loads last so
        /// the other plugins are already in Chainloader.PluginInfos when it starts, and the scene
        /// objects come after the plugins.
        /// </summary>
        private static void StartGame(List<string> without, bool extraSlots)
        {
            if (!without.Contains("SilverRing"))
            {
                var ring = Prefab("SilverRing", false);
                var shared = ring.AddComponent<ItemDrop>().m_itemData.m_shared;
                shared.m_name = "$item_silverring";
                shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
                shared.m_weight = 0.3f;
                shared.m_useDurability = true;
                shared.m_maxDurability = 200f;
                // PrintState prints item.m_dropPrefab.name for each item it checks, which needs
                // this link back to the prefab.
                ring.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = ring;
                PrefabManager.Instance.AddPrefab(ring);
            }

            var plugins = new List<Type> { typeof(MTMagiaPlugin) };
            if (extraSlots)
            {
                plugins.Add(typeof(ExtraSlots.ExtraSlotsPlugin));
                plugins.Add(typeof(ExtraSlotsCustomSlots.ExtraSlotsCustomSlotsPlugin));
            }
            plugins.Add(typeof(CalvoDexPlugin));
            Chainloader.Load(plugins.ToArray());

            new GameObject("_NetworkManager").AddComponent<ZNet>();
            var scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(GamePrefabs.Where(n => !without.Contains(n)).Select(n => Prefab(n, true)));
            new GameObject("_GameCamera").AddComponent<GameCamera>();
            TMP_Settings.defaultFontAsset = new TMP_FontAsset { name = "Valheim-AveriaSerifLibre" };
            new GameObject("_MT_Caster").AddComponent<Caster>();
            var playerObject = new GameObject("Player");
            playerObject.AddComponent<Rigidbody>();
            _player = playerObject.AddComponent<Player>();
            playerObject.AddComponent<PlayerController>();
            // The player starts grounded and as the local player; fall is the only command that
            // takes it off the ground.
            _player.SetGroundContact(true);
            Player.m_localPlayer = _player;
            Pergaminos.Aprender(_player, "impulso_viento");
            // No later line changes these axes, so mouse input stays fixed for the whole run.
            Input.SetAxis("Mouse X", 1f);
            Input.SetAxis("Mouse Y", 0.5f);

            // Lists each item registered with ItemManager, its recipe with each resource and
            // per-level amount, and its m_name translated to English and French.
            var localization = LocalizationManager.Instance.GetLocalization();
            foreach (var item in ItemManager.Instance.Items)
            {
                var shared = item.ItemDrop.m_itemData.m_shared;
                var recipe = item.Recipe;
                Say("item " + item.ItemPrefab.name + ": " + shared.m_itemType + ", max quality " + shared.m_maxQuality
                    + ", weight " + F(shared.m_weight) + ", stack " + shared.m_maxStackSize + ", durability " + (shared.m_useDurability ? "on" : "off")
                    + "; recipe " + recipe.m_amount + " at " + recipe.m_craftingStation + " level " + recipe.m_minStationLevel
                    + " (repair " + recipe.m_repairStation + "): "
                    + string.Join(", ", recipe.m_resources.Select(r => r.m_resItem + " " + r.m_amount + " +" + r.m_amountPerLevel + "/level" + (r.m_recover ? "" : " not recovered")))
                    + "; English \"" + localization.TryTranslate("English", shared.m_name) + "\", French \"" + localization.TryTranslate("French", shared.m_name) + "\"");
            }
            // Null when SilverRing was left out, and the line is then skipped.
            var silver = PrefabManager.Instance.GetPrefab("SilverRing")?.GetComponent<ItemDrop>().m_itemData.m_shared;
            if (silver != null)
            {
                Say("item SilverRing: " + silver.m_itemType + ", max quality " + silver.m_maxQuality + ", weight " + F(silver.m_weight) + ", name " + silver.m_name);
            }
            // One frame runs before the first report; marking everything created so far keeps
            // setup objects out of it, so that report mostly notes starting values, which Changed
            // keeps silent.
            Frame();
            Reported.UnionWith(EngineLoop.Created);
            Report();
        }

        // A game prefab: a root with a child holding the usual parts of a vanilla effect.
        private static GameObject Prefab(string name, bool effect)
        {
            var root = new GameObject(name);
            if (effect)
            {
                var child = new GameObject("effect", typeof(ParticleSystem), typeof(Light), typeof(Collider), typeof(Rigidbody), typeof(Behaviour));
                child.transform.SetParent(root.transform, false);
            }
            EngineLoop.MakePrefab(root);
            return root;
        }

        /// <summary>
        /// Splits on spaces; a token starting with a quote runs to the next quote, so click "Fire
        /// bolt" gives click and Fire bolt, and an unclosed quote runs to the end of the line.
        /// </summary>
        private static List<string> Tokens(string line)
        {
            var tokens = new List<string>();
            for (int i = 0; i < line.Length;)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                // An unquoted token ends at the next space, not a tab; i then jumps past that
                // space or the closing quote.
                int end = line[i] == '"' ? line.IndexOf('"', i + 1) : line.IndexOf(' ', i);
                end = end < 0 ? line.Length : end;
                // A quoted token's substring starts at its opening quote and stops before the
                // closing one, so Trim removes the opening quote.
                tokens.Add(line.Substring(i, end - i).Trim('"'));
                i = end + 1;
            }
            return tokens;
        }

        /// <summary>
        /// Invariant culture, so "1.5" parses whatever the locale; a bad number throws
        /// FormatException, which Run reports.
        /// </summary>
        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// "LeftShift+Space" gives two keys, matched case-insensitively; an unknown name throws
        /// ArgumentException, which Run reports.
        /// </summary>
        private static KeyCode[] Keys(string s) => s.Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();

        /// <summary>
        /// Drawn is cleared first so only this frame's GUI rects are read for the bar.
        /// </summary>
        private static void Frame()
        {
            GUI.Drawn.Clear();
            EngineLoop.Frame(FrameTime);
            // The HUD bar: background, top line, fill, cap tick, then the x1 marks.
            if (GUI.Drawn.Count >= 4)
            {
                Rect bar = GUI.Drawn[0].rect, fill = GUI.Drawn[2].rect, cap = GUI.Drawn[3].rect;
                // The cap tick's x moves right by a tenth of the bar height before becoming a
                // fraction: bar at x 100, width 200, height 20 and tick at x 148 give (148 + 2 -
                // 100) / 200 = 0.25.
                float scale = bar.height / 10f;
                _hudPeak = Math.Max(_hudPeak, fill.width / bar.width);
                _hudCap = F((cap.x + scale - bar.x) / bar.width);
            }
            _hudShown = GUI.Drawn.Count >= 4;
        }

        /// <summary>
        /// Runs round(seconds / 0.02) frames, so 1 second runs 50 and less than half a frame runs
        /// none; realTime sleeps 20 ms per frame so wall-clock time passes too.
        /// </summary>
        private static void Frames(float seconds, bool realTime = false)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
            {
                Frame();
                if (realTime)
                {
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Runs one command chosen by its first token; hold calls it again on the rest of its line.
        /// </summary>
        private static void Run(List<string> t)
        {
            try
            {
                switch (t[0])
                {
                    case "ring":
                        // ring N Q gives the player the ObdatorSilverRingN item at quality Q,
                        // marked equipped: ring 2 3 looks up ObdatorSilverRing2 and sets quality
                        // 3.
                        var prefab = PrefabManager.Instance.GetPrefab("ObdatorSilverRing" + t[1]);
                        if (prefab == null)
                        {
                            Say("no ring item ObdatorSilverRing" + t[1]);
                            break;
                        }
                        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                        item.m_quality = int.Parse(t[2]);
                        item.m_equipped = true;
                        _player.GetInventory().AddItem(item);
                        break;
                    case "unequip":
                        // Each equipped item is removed from the inventory, not just unequipped.
                        foreach (var worn in _player.GetInventory().GetEquippedItems())
                        {
                            _player.GetInventory().RemoveItem(worn);
                        }
                        break;
                    case "skill":
                        _player.SetSkillLevel(Skills.SkillType.ElementalMagic, Number(t[1]));
                        break;
                    case "eitr":
                        _player.m_eitr = Number(t[1]);
                        break;
                    case "enemy":
                        AddCharacter(t);
                        break;
                    case "dash":
                        WindImpulseVfx.Spawn(_player);
                        break;
                    case "mk1jump":
                        Mk1SaltoPatch.Salto(_player);
                        break;
                    case "fall":
                        // fall H: one frame in the air at height H, then one frame grounded at
                        // height 0, keeping x and z.
                        Vector3 at = _player.transform.position;
                        _player.transform.position = new Vector3(at.x, Number(t[1]), at.z);
                        _player.SetGroundContact(false);
                        Frame();
                        _player.transform.position = new Vector3(at.x, 0f, at.z);
                        _player.SetGroundContact(true);
                        Frame();
                        break;
                    case "press":
                        // The keys are down for exactly one frame; their release is seen only by
                        // the next frame a later command runs.
                        foreach (var key in Keys(t[1])) Input.SetKey(key, true);
                        Frame();
                        foreach (var key in Keys(t[1])) Input.SetKey(key, false);
                        break;
                    case "hold":
                        // hold KEYS SECONDS [COMMAND...]: the command runs at the end, while the keys are still down.
                        foreach (var key in Keys(t[1])) Input.SetKey(key, true);
                        Frames(Number(t[2]));
                        if (t.Count > 3)
                        {
                            Run(t.Skip(3).ToList());
                        }
                        foreach (var key in Keys(t[1])) Input.SetKey(key, false);
                        // One more frame after release, so the release is seen before the report.
                        Frame();
                        break;
                    case "click":
                        // Takes the first active Button, in scene order, whose object is named
                        // Element_ plus the argument or that has an active label whose text is
                        // exactly the argument.
                        var button = EngineLoop.Scene.SelectMany(g => g.GetComponentsInChildren<Button>(false))
                            .FirstOrDefault(b => b.gameObject.activeInHierarchy && (b.gameObject.name == "Element_" + t[1]
                                || b.GetComponentsInChildren<TextMeshProUGUI>(false).Any(l => l.text == t[1])));
                        if (button == null)
                        {
                            Say("no active button " + t[1]);
                            break;
                        }
                        button.onClick.Invoke();
                        break;
                    case "wait":
                        Frames(Number(t[1]), true);
                        break;
                    case "config":
                        // The tokens after the key are joined with single spaces into the value.
                        EditConfig(t[1], t[2], string.Join(" ", t.Skip(3)));
                        break;
                    case "textinput":
                        // Any argument other than open closes it.
                        TextInput.m_visible = t[1] == "open";
                        break;
                    case "state":
                        PrintState();
                        break;
                    default:
                        Say("unknown command " + t[0]);
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                // A missing token throws ArgumentOutOfRangeException from the list indexer, which
                // is an ArgumentException and lands here too; any other exception ends the run.
                Say("bad command: " + e.Message);
            }
        }

        /// <summary>
        /// KIND is the sixth token, empty when absent: trader adds a Trader beside the Character,
        /// player makes it a Player, tamed sets m_tamed, friendly puts it in the Dverger faction,
        /// anything else gives a plain untamed Character.
        /// </summary>
        private static void AddCharacter(List<string> t)
        {
            string kind = t.Count > 5 ? t[5] : "";
            var go = new GameObject(t[1]);
            go.transform.position = new Vector3(Number(t[2]), Number(t[3]), Number(t[4]));
            if (kind == "trader")
            {
                go.AddComponent<Trader>();
            }
            Character c = kind == "player" ? go.AddComponent<Player>() : go.AddComponent<Character>();
            c.m_tamed = kind == "tamed";
            if (kind == "friendly")
            {
                c.m_faction = Character.Faction.Dverger;
            }
        }

        // As a user edits the file: the key's line in its section, or a new line there.
        private static void EditConfig(string section, string key, string value)
        {
            string path = Path.Combine(Paths.ConfigPath, CalvoDexPlugin.PluginGuid + ".cfg");
            var lines = File.ReadAllLines(path).ToList();
            // A missing section header is appended at the end of the file; the key is looked for
            // only up to the next line starting with "[", and a new key line goes just before that
            // header, after any blank lines.
            int start = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                start = lines.Count - 1;
            }
            int end = lines.FindIndex(start + 1, l => l.TrimStart().StartsWith("["));
            end = end < 0 ? lines.Count : end;
            int at = lines.FindIndex(start, end - start, l => l.Split('=')[0].Trim() == key && !l.TrimStart().StartsWith("#"));
            if (at >= 0)
            {
                lines[at] = key + " = " + value;
            }
            else
            {
                lines.Insert(end, key + " = " + value);
            }
            File.WriteAllLines(path, lines);
        }

        // Prints a value when it differs from the one last printed; the first one is only noted.
        private static void Changed(string key, string value)
        {
            if (Last.TryGetValue(key, out string old) && old == value)
            {
                return;
            }
            bool first = !Last.ContainsKey(key);
            Last[key] = value;
            if (value != null && !first)
            {
                Say(key + " " + value);
            }
        }

        // What the plugin did since the last report.
        private static void Report()
        {
            // Reported.Add inside the filter both tests and marks each object, and ToList runs all
            // of it before any printing.
            foreach (var go in EngineLoop.Created.Where(g => g != null && g.transform.parent == null && Reported.Add(g)).ToList())
            {
                // Tint comes from the first particle system, inactive children included; without
                // one, no tint is printed.
                var ps = go.GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault();
                float? life = EngineLoop.LifetimeOf(go);
                Say("spawned " + go.name + " at " + go.transform.position + " scale " + F(go.transform.localScale.x)
                    + (ps != null ? " tint " + Hex(ps.main.startColor) : "") + (life != null ? " lifetime " + F(life.Value) : "")
                    + (go.GetComponent<AudioSource>() is { } audio ? " audio 3D " + (audio.spatialBlend >= 1f) + " playing " + audio.isPlaying : ""));
                foreach (var light in go.GetComponentsInChildren<Light>(true).Where(l => l.enabled))
                {
                    Say("light " + go.name + " " + light.type + " " + Hex(light.color) + " range " + F(light.range) + " intensity " + F(light.intensity));
                }
            }
            foreach (var c in Character.GetAllCharacters().ToList())
            {
                HitsSeen.TryGetValue(c, out int seen);
                foreach (var hit in c.m_hits.Skip(seen))
                {
                    var d = hit.m_damage;
                    // The label is the first nonzero of lightning, fire, frost and poison, else
                    // blunt: a hit with 10 fire and 5 frost prints fire.
                    string type = d.m_lightning > 0 ? "lightning" : d.m_fire > 0 ? "fire" : d.m_frost > 0 ? "frost" : d.m_poison > 0 ? "poison" : "blunt";
                    Say("damage " + c.name + " " + type + " " + F(hit.GetTotalDamage()) + " stagger " + F(hit.m_staggerMultiplier) + ", health " + F(c.m_health));
                }
                // Storing the count makes the next report start after these hits.
                HitsSeen[c] = c.m_hits.Count;
            }
            foreach (string message in _player.m_messages)
            {
                Say("message \"" + message + "\"");
            }
            // Cleared after printing so each message prints once.
            _player.m_messages.Clear();
            Changed("eitr", F(_player.GetEitr()));
            Changed("velocity", _player.GetComponent<Rigidbody>().velocity.ToString());
            Changed("inertia", ImpulsoInercia.Actual.ToString());
            Changed("statuses", string.Join(", ", KnownStatuses.Where(s => _player.GetSEMan().HaveStatusEffect(s.GetStableHashCode()))));
            Changed("skill raised", F(_player.m_skillRaised));
            Changed("toki steps", MT.Paso.HabilidadPaso.Usados.ToString());
            Changed("cursor", Cursor.lockState + " visible " + Cursor.visible);
            Changed("mouse look", _player.m_mouseLook.ToString());
            Changed("wheel", WheelState());
            // Printed when the bar was seen since the last report; the peak drops to 0 while the
            // bar stays up so the next report prints again, and to -1 once hidden, after one line
            // ending "now hidden".
            if (_hudPeak >= 0f)
            {
                Say("hud bar fill up to " + F(_hudPeak) + ", cap tick " + _hudCap + (_hudShown ? "" : ", now hidden"));
                _hudPeak = _hudShown ? 0f : -1f;
            }
        }

        /// <summary>
        /// Null when no Obdator_ElementMenu is in the scene, which Changed records silently;
        /// otherwise the first CanvasGroup under it is the panel and its first direct child label
        /// is the hub.
        /// </summary>
        private static string WheelState()
        {
            var wheel = EngineLoop.Scene.FirstOrDefault(g => g.name == "Obdator_ElementMenu");
            if (wheel == null)
            {
                return null;
            }
            var panel = wheel.GetComponentsInChildren<CanvasGroup>(true)[0].gameObject;
            var hub = panel.GetComponentsInChildren<TextMeshProUGUI>(true).First(l => l.transform.parent == panel.transform);
            return (panel.activeSelf ? "active" : "inactive") + ", alpha " + F(panel.GetComponent<CanvasGroup>().alpha) + ", hub " + hub.text;
        }

        /// <summary>
        /// Prints the player, each other character, the plugin's settings, its selected element and
        /// menu key, the top-level objects, each sprite icon, and how custom slot 1 judges each
        /// equipped item and SilverRing.
        /// </summary>
        private static void PrintState()
        {
            Say("player at " + _player.transform.position + " health " + F(_player.m_health) + " eitr " + F(_player.GetEitr())
                + " skill " + F(_player.GetSkillLevel(Skills.SkillType.ElementalMagic)));
            foreach (var c in Character.GetAllCharacters().Where(c => c != _player))
            {
                Say("character " + c.name + " at " + c.transform.position + " health " + F(c.m_health));
            }
            // Value is fetched by reflection because the entries are ConfigEntry<T> with differing
            // T.
            foreach (var field in typeof(CalvoDexPlugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType)))
            {
                var entry = (ConfigEntryBase)field.GetValue(null);
                Say("setting " + field.Name + " = " + (entry == null ? "(unbound)" : entry.GetType().GetProperty("Value").GetValue(entry)));
            }
            var registry = typeof(CalvoDexPlugin).Assembly.GetType("CalvoDex.ElementRegistry");
            Say("selected element " + registry.GetProperty("Current", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)
                + ", menu key " + typeof(CalvoDexPlugin).GetField("MenuKeyCode", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            Say("objects " + string.Join(", ", EngineLoop.Scene.Where(g => g.transform.parent == null).Select(g => g.name)));
            // Covers Image components with a sprite under top-level objects, inactive ones
            // included; white pixels counts fully white RGB with any alpha above 0.
            foreach (var image in EngineLoop.Scene.Where(g => g.transform.parent == null).SelectMany(g => g.GetComponentsInChildren<Image>(true)).Where(i => i.sprite != null))
            {
                var texture = image.sprite.texture;
                var pixels = texture.GetPixels32();
                Say("icon " + image.gameObject.name + " " + image.sprite.name + " " + texture.width + "x" + texture.height
                    + ", corner alpha " + texture.GetPixel32(0, 0).a + ", white pixels " + pixels.Count(p => p.r == 255 && p.g == 255 && p.b == 255 && p.a > 0)
                    + ", disc " + Hex(new Color(texture.GetPixel32(116, 64).r / 255f, texture.GetPixel32(116, 64).g / 255f, texture.GetPixel32(116, 64).b / 255f)));
            }
            var slot = Type.GetType("ExtraSlotsCustomSlots.UserDefinedSlot, ExtraSlotsCustomSlots");
            var slots = (ExtraSlotsCustomSlots.UserDefinedSlot[])slot.GetField("userDefinedSlots").GetValue(null);
            var items = _player.GetInventory().GetEquippedItems().ToList();
            // The SilverRing prefab's own item data is checked along with what is worn, when it is
            // registered.
            items.AddRange(PrefabManager.Instance.GetPrefab("SilverRing") is { } silver ? new[] { silver.GetComponent<ItemDrop>().m_itemData } : new ItemDrop.ItemData[0]);
            foreach (var item in items)
            {
                Say((item.m_equipped ? "worn " : "item ") + item.m_dropPrefab.name + " quality " + item.m_quality
                    + ": custom slot 1 takes it " + (slots.Length > 0 && slots[0].itemIsValid(item))
                    + ", custom slot item " + ExtraSlots.Slots.IsCustomSlotItem(item));
            }
        }
    }
}
