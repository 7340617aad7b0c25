// Stand-in for the game Valheim (assembly_valheim): characters, the local player and what the plugin asks of
// them. Plain: no animation, no AI; health, eitr, skills, inventory, status effects and ground contact are kept.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Dverger
    }

    private static readonly List<Character> s_characters = new List<Character>();

    public Faction m_faction = Faction.ForestMonsters;
    public bool m_tamed;
    public float m_health = 100f;
    // Every hit taken, in order.
    public readonly List<HitData> m_hits = new List<HitData>();
    private bool m_groundContact;
    private float m_maxAirAltitude;
    private Vector3 m_groundContactPoint;
    protected readonly SEMan m_seman = new SEMan();

    public static List<Character> GetAllCharacters() => s_characters;

    protected virtual void Awake() => s_characters.Add(this);
    private void OnDestroy() => s_characters.Remove(this);

    // The physics step.
    private void FixedUpdate() => UpdateGroundContact(Time.fixedDeltaTime);

    // On ground contact the max air altitude is reset to the current height; in the air it follows the peak.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateGroundContact(float dt)
    {
        float y = transform.position.y;
        m_maxAirAltitude = m_groundContact ? y : Mathf.Max(m_maxAirAltitude, y);
    }

    // What the physics reports: touching the ground here, or not.
    public void SetGroundContact(bool contact)
    {
        m_groundContact = contact;
        m_groundContactPoint = contact ? transform.position : Vector3.zero;
    }

    public bool IsOnGround() => m_groundContact;
    public bool IsDead() => m_health <= 0f;
    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    /// <summary>
    /// These six are fixed at false for every character, the player too; in the game a swimming,
    /// staggering, encumbered or dodging player reports true.
    /// </summary>
    public bool IsTeleporting() => false;
    public bool IsSwimming() => false;
    public bool IsStaggering() => false;
    public bool IsAttached() => false;
    public bool IsEncumbered() => false;
    public bool InDodge() => false;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    public SEMan GetSEMan() => m_seman;
    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }

    // Takes the hit's total off health and keeps the hit.
    public void Damage(HitData hit)
    {
        m_hits.Add(hit);
        // Health drops by the raw total with no armour, resistances, stagger or death handling,
        // and no network step as in the game.
        m_health -= hit.GetTotalDamage();
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    private readonly Inventory m_inventory = new Inventory();
    private readonly Dictionary<Skills.SkillType, float> m_skills = new Dictionary<Skills.SkillType, float>();
    public float m_eitr = 100f;
    public Vector2 m_mouseLook;
    public readonly List<string> m_messages = new List<string>();
    public float m_skillRaised;

    protected override void Awake()
    {
        m_faction = Faction.Players;
        base.Awake();
    }

    public override bool IsPlayer() => true;
    public bool InPlaceMode() => false;
    public Inventory GetInventory() => m_inventory;
    public float GetEitr() => m_eitr;
    public void UseEitr(float v) => m_eitr = Mathf.Max(0f, m_eitr - v);
    public void AddEitr(float v) => m_eitr += v;
    public void SetMouseLook(Vector2 mouseLook) => m_mouseLook = mouseLook;
    public void SetSkillLevel(Skills.SkillType skill, float level) => m_skills[skill] = level;
    public override float GetSkillLevel(Skills.SkillType skill) => m_skills.TryGetValue(skill, out float level) ? level : 0f;
    /// <summary>
    /// The skill is ignored and the value only summed into m_skillRaised; the game advances that
    /// skill's own level.
    /// </summary>
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skillRaised += value;

    public void ForceJump(Vector3 vel, bool resetFallDamage = true)
    {
        // resetFallDamage is ignored here; in the game it resets the fall tracking, while this
        // stub leaves m_maxAirAltitude unchanged.
        GetComponent<Rigidbody>().velocity = vel;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => m_messages.Add(msg);
}

public class BaseAI : MonoBehaviour
{
    // By faction; a tamed character is never an enemy.
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a.IsTamed() || b.IsTamed())
        {
            return false;
        }
        bool aFriendly = a.m_faction == Character.Faction.Players || a.m_faction == Character.Faction.Dverger;
        bool bFriendly = b.m_faction == Character.Faction.Players || b.m_faction == Character.Faction.Dverger;
        return aFriendly != bFriendly;
    }
}

public class Trader : MonoBehaviour
{
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_blunt, m_fire, m_frost, m_lightning, m_poison;

        public float GetTotalDamage() => m_blunt + m_fire + m_frost + m_lightning + m_poison;
    }

    public DamageTypes m_damage;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point;
    public Vector3 m_dir;
    public Skills.SkillType m_skill;
    public float m_skillLevel;
    public Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        ElementalMagic = 9,
        BloodMagic = 10
    }
}

public class SEMan
{
    private readonly HashSet<int> m_statusEffects = new HashSet<int>();

    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Contains(nameHash);
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.Remove(nameHash);

    public void AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int variant = -1)
        => m_statusEffects.Add(nameHash);
}

public static class StringExtensionMethods
{
    // A hash that is the same in every process (string.GetHashCode is not).
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str)
            {
                // An FNV-1a style hash, not the game's algorithm, so values here differ from the
                // game's for the same string.
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}
