// Stand-in for MT Magia (with MT Core and MT Toki Step): the plugin and its settings, the caster, the spell
// book, scrolls, cooldowns, eitr payment, the Wind Impulse VFX, the Mk-I armour jump and the Toki Step.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using MT.Core;
using MT.Core.Habilidades;
using UnityEngine;

namespace MT.Magia
{
    [BepInPlugin("mushokutensei.magia", "MT Magia", "1.0.0")]
    public sealed class MTMagiaPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<float> CargaVelocidad;
        public static ConfigEntry<float> CargaMana;

        private void Awake()
        {
            CargaVelocidad = Config.Bind("Carga", "CargaVelocidad", 0.4f, "Charge multiplier gained per second.");
            CargaMana = Config.Bind("Carga", "CargaMana", 6f, "Eitr per unit of charge, as a multiple of the spell's cost.");
            MTKeys.Paso = Config.Bind("Teclas", "Paso", KeyCode.F, "Toki Step key.");
        }

        private void Update()
        {
            if (Player.m_localPlayer != null && Input.GetKeyDown(MTKeys.Paso.Value))
            {
                MT.Paso.HabilidadPaso.Usar(Player.m_localPlayer);
            }
        }
    }

    // The caster of the staff spells. Staff casting itself is not part of this stand-in.
    public sealed class Caster : MonoBehaviour
    {
        public static Caster Instance;
        public static bool IsActiveCasting;
        public static bool SegundoActivo;
        public static bool MenuOpen;

        private void Awake() => Instance = this;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
        }

        public static float ManaCost(Player player, Spell spell) => spell.Mana;

        public static void PlayLaunchSound(Player player, Spell spell) => Debug.Log("MT: launch sound of " + spell.Name);

        private static bool CanTakeInput() => Player.m_localPlayer != null && !TextInput.IsVisible();
    }

    public static class WindImpulseVfx
    {
        // The wind dash's own VFX.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Spawn(Player player)
        {
            var go = new GameObject("MT_WindImpulseVfx");
            go.transform.position = player.transform.position;
            var main = go.AddComponent<ParticleSystem>().main;
            main.startColor = new Color(0.8f, 0.95f, 1f);
            Object.Destroy(go, 1.5f);
        }
    }

    public static class Mk1SaltoPatch
    {
        // The Mk-I armour jump, which shows the wind dash's VFX.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Salto(Player player)
        {
            WindImpulseVfx.Spawn(player);
        }
    }

    public static class Fx
    {
        public static Vector3 AimDir(Player player) => player.transform.forward;

        public static void AddSE(Player player, string name, float duration)
            => player.GetSEMan().AddStatusEffect(name.GetStableHashCode(), true);
    }

    public static class Levitacion
    {
        public static bool Active;

        public static void Impulsar(Vector3 impulse) => Player.m_localPlayer.GetComponent<Rigidbody>().velocity = impulse;
    }

    public static class ImpulsoInercia
    {
        public static Vector3 Actual;

        public static void Lanzar(Vector3 push) => Actual = push;
    }
}

namespace MT.Core
{
    public static class MTKeys
    {
        public static ConfigEntry<KeyCode> Paso;
        public static bool Bloqueadas;
    }
}

namespace MT.Core.I18n
{
    public static class Tr
    {
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            ["magia_are_exhausted_can_t_cast"] = "You are exhausted and can't cast.",
            ["magia_not_enough_eitr"] = "Not enough eitr."
        };

        public static string Get(string key) => English.TryGetValue(key, out string text) ? text : key;
    }
}

namespace MT.Core.Mana
{
    public static class Agotamiento
    {
        // Out of eitr.
        public static bool IsExhausted(Player player) => player.GetEitr() < 1f;
    }
}

namespace MT.Core.Habilidades
{
    public sealed class Spell
    {
        public Spell(string id, string name, string school, float mana, float cooldown)
        {
            Id = id;
            Name = name;
            School = school;
            Mana = mana;
            Cooldown = cooldown;
        }

        public string Id { get; }
        public string Name { get; }
        public string School { get; }
        public float Mana { get; }
        public float Cooldown { get; }

        // Whether the player has the eitr to cast it.
        public bool Alcanza(Player player, ref string reason)
        {
            if (player.GetEitr() >= Mana)
            {
                return true;
            }
            reason = MT.Core.I18n.Tr.Get("magia_not_enough_eitr");
            return false;
        }

        // Pays the mana cost in eitr and starts the cooldown; false when short.
        public bool Pagar(Player player, out string reason)
        {
            reason = null;
            if (!Alcanza(player, ref reason))
            {
                return false;
            }
            player.UseEitr(Mana);
            Esperas.Iniciar(player, this);
            return true;
        }
    }

    public static class SpellBook
    {
        public static readonly List<Spell> All = new List<Spell>
        {
            new Spell("impulso_viento", "Wind Impulse", "Viento", 10f, 3f)
        };
    }

    public static class Pergaminos
    {
        private static readonly Dictionary<Player, HashSet<string>> Known = new Dictionary<Player, HashSet<string>>();

        public static void Aprender(Player player, string spellId)
        {
            if (!Known.TryGetValue(player, out var ids))
            {
                Known[player] = ids = new HashSet<string>();
            }
            ids.Add(spellId);
        }

        public static bool Knows(Player player, string spellId) => Known.TryGetValue(player, out var ids) && ids.Contains(spellId);

        public static bool CanCast(Player player, Spell spell) => Knows(player, spell.Id) && !player.IsDead();
    }

    public static class Esperas
    {
        private static readonly Dictionary<(Player, string), float> Until = new Dictionary<(Player, string), float>();

        public static void Iniciar(Player player, Spell spell) => Until[(player, spell.Id)] = Time.time + spell.Cooldown;

        public static float Restante(Player player, Spell spell)
            => Until.TryGetValue((player, spell.Id), out float until) ? Mathf.Max(0f, until - Time.time) : 0f;
    }

    public static class Escuelas
    {
        public static Skills.SkillType Skill(string school) => Skills.SkillType.ElementalMagic;
    }

    public static class UsoMagia
    {
        public static void Lanzado(Player player, Spell spell) => Debug.Log("MT: " + spell.Name + " cast");
    }

    public static class Focus
    {
        public static bool HasFocus(Player player) => false;
    }
}

namespace MT.Paso
{
    public static class HabilidadPaso
    {
        public static int Usados;

        // The Toki Step.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Usar(Player p)
        {
            Usados++;
            Debug.Log("MT: Toki Step");
            return true;
        }
    }
}
