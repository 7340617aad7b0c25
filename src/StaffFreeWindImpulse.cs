/*
 * Lets the local player cast the wind-impulse spell without a staff by holding a configured key
 * while wearing any Obdator ring. The launch can be charged up to a strength cap set by the ring's
 * quality. A Harmony postfix on Caster.Update drives the cycle. A key-down starts a charge in
 * TryStartCharge, each frame while the key is held UpdateStaffFreeCharge ramps the multiplier and
 * drains eitr in increments, and releasing the key calls FinishCharge, which pays the spell and
 * launches the player. Every disqualifying condition goes through CancelCharge, which refunds the
 * eitr drained so far. The charge state lives in static fields that the HUD reads through
 * IsCharging, ChargeFraction and LimitFraction. A prefix on another step ability suppresses it
 * while the key would start or continue a charge.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using MT.Core;
using MT.Core.Habilidades;
using MT.Core.I18n;
using MT.Core.Mana;
using MT.Magia;
using UnityEngine;

namespace CalvoDex;

internal static class StaffFreeWindImpulse
{
    /// <summary>
    /// Spell id looked up in SpellBook.All by FindWindImpulse.
    /// </summary>
    private const string WindImpulseId = "impulso_viento";
    /// <summary>
    /// Status name hashed with GetStableHashCode, then removed and re-added on each launch.
    /// </summary>
    private const string NoFallStatus = "MT_ImpulsoViento";
    private const string DashStatus = "MT_ImpulsoCarrera";
    private const int MaxRingQuality = 4;
    /// <summary>
    /// Top of the HUD scale. ChargeMaxForQuality(4) also gives 5, so a quality-4 ring fills the
    /// whole bar.
    /// </summary>
    private const float MaxChargeMultiplier = 5f;
    private const float MinChargeTime = 0.25f; // lets a very quick tap stay a dash, not a charged jump
    /// <summary>
    /// Reflection against the magic plugin. If that type is absent, both config fields stay null
    /// and ReadConfig falls back to built-in defaults.
    /// </summary>
    private static readonly Type MagicPluginType = AccessTools.TypeByName("MT.Magia.MTMagiaPlugin");
    private static readonly FieldInfo ChargeSpeedField = MagicPluginType == null ? null : AccessTools.Field(MagicPluginType, "CargaVelocidad");
    private static readonly FieldInfo ChargeManaField = MagicPluginType == null ? null : AccessTools.Field(MagicPluginType, "CargaMana");
    /// <summary>
    /// Invoked as a static method with no arguments in IsInputBlocked. If it is not found, that
    /// check is skipped.
    /// </summary>
    private static readonly MethodInfo CanTakeInputMethod = AccessTools.Method(typeof(Caster), "CanTakeInput");

    /// <summary>
    /// These charge fields are reset together by FinishCharge and CancelCharge.
    /// </summary>
    private static bool _staffFreeCharging;
    private static float _chargeStart;
    /// <summary>
    /// Eitr drained so far during the charge. It is refunded on cancel or on a failed release, and
    /// it sets _chargeMult.
    /// </summary>
    private static float _chargePaid;
    private static float _chargeMult = 1f;
    private static int _chargeQuality;
    private static Spell _chargeSpell;
    private static Player _chargePlayer;
    /// <summary>
    /// One flag shared by every error path, so only the first error of the session is logged.
    /// </summary>
    private static bool _errorLogged;

    // HUD state (read by WindChargeHud) — exposed so the bar only shows while charging.
    internal static bool IsCharging
    {
        // Also requires the charging player to be the current, living local player, so state left
        // over from another player does not show the bar.
        get
        {
            Player player = Player.m_localPlayer;
            return _staffFreeCharging && player != null && _chargePlayer == player && !player.IsDead();
        }
    }

    /// <summary>
    /// Maps the multiplier onto 0–1 of the full x5 range. Example: 3 → (3 − 1) / 4 = 0.5.
    /// </summary>
    internal static float ChargeFraction =>
        Mathf.Clamp01((_chargeMult - 1f) / (MaxChargeMultiplier - 1f));

    // Fraction of the bar the current ring's cap covers (0–1). Mana can't push the multiplier past
    // this, so the HUD draws a tick here to show where the ring's limit is — otherwise the bar fills
    // as if more strength were available, even though the extra mana is just wasted.
    internal static float LimitFraction =>
        _chargeQuality <= 0
            ? 0f
            : Mathf.Clamp01((ChargeMaxForQuality(_chargeQuality) - 1f) / (MaxChargeMultiplier - 1f));

    /// <summary>
    /// Does nothing on a headless instance. The Caster.Update patch is required, and the
    /// step-ability patch is applied only when that type and method exist.
    /// </summary>
    internal static void Initialize(Harmony harmony)
    {
        if (CalvoDexPlugin.IsHeadless) return;
        try
        {
            var updatePostfix = new HarmonyMethod(typeof(StaffFreeWindImpulse), nameof(UpdatePostfix));
            var tokiStepPrefix = new HarmonyMethod(typeof(StaffFreeWindImpulse), nameof(TokiStepPrefix));
            var target = AccessTools.Method(typeof(Caster), "Update");
            var tokiStep = AccessTools.TypeByName("MT.Paso.HabilidadPaso") is { } tokiType
                ? AccessTools.Method(tokiType, "Usar")
                : null;
            // The throw lands in the catch below, so a missing method is logged once instead of
            // crashing the plugin.
            if (target == null) throw new MissingMethodException("Required MT.Magia method Caster.Update was not found.");
            harmony.Patch(target, postfix: updatePostfix);
            if (tokiStep != null) harmony.Patch(tokiStep, prefix: tokiStepPrefix);
        }
        catch (Exception ex)
        {
            LogErrorOnce("Could not patch staff-free Wind Impulse: " + ex);
        }
    }

    /// <summary>
    /// Returning false skips the original step method and reports false as its result.
    /// </summary>
    private static bool TokiStepPrefix(Player p, ref bool __result)
    {
        if (CalvoDexPlugin.IsHeadless) return true;
        if (!ShouldBlockTokiStep(p)) return true;
        __result = false;
        return false;
    }

    /// <summary>
    /// Blocks while a charge is active, and also when every condition for starting a charge holds
    /// and the cast key is held, so the same key press does not also trigger the step.
    /// </summary>
    private static bool ShouldBlockTokiStep(Player player)
    {
        if (_staffFreeCharging) return true;
        if (!CalvoDexPlugin.Enabled.Value
            || !CalvoDexPlugin.EnableStaffFreeWindImpulse.Value
            || player == null
            || player.IsDead()
            || player.InPlaceMode()
            || IsInputBlocked()
            || Focus.HasFocus(player)
            || ObdatorRings.GetBestEquippedQuality(player) <= 0
            || !IsCastKeyHeld()) return false;

        Spell spell = FindWindImpulse();
        return spell != null && Pergaminos.Knows(player, spell.Id) && Pergaminos.CanCast(player, spell);
    }

    private static void UpdatePostfix(Caster __instance)
    {
        if (CalvoDexPlugin.IsHeadless) return;
        try
        {
            // A null caster ends any charge in progress and refunds it to the local player.
            if (__instance == null)
            {
                if (_staffFreeCharging) CancelCharge(Player.m_localPlayer);
                return;
            }
            // A charge in progress is advanced every tick whatever the instance.
            // UpdateStaffFreeCharge does its own checks.
            if (_staffFreeCharging)
            {
                UpdateStaffFreeCharge();
                return;
            }
            // A new charge starts only from the main Caster instance, on the frame the key goes
            // down.
            if (!CalvoDexPlugin.Enabled.Value
                || !CalvoDexPlugin.EnableStaffFreeWindImpulse.Value
                || __instance != Caster.Instance
                || IsInputBlocked()
                || !IsCastKeyDown()) return;
            TryStartCharge();
        }
        catch (Exception ex)
        {
            // Any exception cancels and refunds the charge, so eitr is not lost when a tick fails.
            CancelCharge(Player.m_localPlayer);
            LogErrorOnce("Staff-free Wind Impulse tick failed: " + ex);
        }
    }

    /// <summary>
    /// Checks run in order, and exhaustion, cooldown and range failures show a message. No eitr is
    /// taken when the charge starts; the spell's own cost is paid on release.
    /// </summary>
    private static void TryStartCharge()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || player.InPlaceMode() || IsInputBlocked() || Focus.HasFocus(player)
            || Caster.IsActiveCasting || Caster.SegundoActivo) return;

        int quality = ObdatorRings.GetBestEquippedQuality(player);
        if (quality <= 0) return;

        Spell spell = FindWindImpulse();
        if (spell == null || !Pergaminos.Knows(player, spell.Id) || !Pergaminos.CanCast(player, spell)) return;

        if (Agotamiento.IsExhausted(player))
        {
            player.Message(MessageHud.MessageType.TopLeft, Tr.Get("magia_are_exhausted_can_t_cast"));
            return;
        }
        float wait = Esperas.Restante(player, spell);
        if (wait > 0f)
        {
            // The remaining wait is rounded up, so 1.2 s shows as "2 s".
            player.Message(MessageHud.MessageType.TopLeft, $"{spell.Name}: {Mathf.CeilToInt(wait)} s");
            return;
        }

        string blockReason = null;
        if (!spell.Alcanza(player, ref blockReason))
        {
            if (!string.IsNullOrEmpty(blockReason)) player.Message(MessageHud.MessageType.TopLeft, blockReason);
            return;
        }

        _staffFreeCharging = true;
        _chargeStart = Time.time;
        _chargePaid = 0f;
        _chargeMult = 1f;
        _chargeQuality = quality;
        _chargeSpell = spell;
        _chargePlayer = player;
    }

    private static void UpdateStaffFreeCharge()
    {
        Player player = Player.m_localPlayer;
        // If the local player changed mid-charge, the refund goes to the player who started the
        // charge.
        if (_chargePlayer != player)
        {
            CancelCharge(_chargePlayer);
            return;
        }
        if (!CalvoDexPlugin.Enabled.Value
            || !CalvoDexPlugin.EnableStaffFreeWindImpulse.Value
            || player == null
            || player.IsDead()
            || player.IsStaggering()
            || player.InPlaceMode()
            || player.IsSwimming()
            || player.IsAttached()
            || player.IsEncumbered()
            || player.InDodge()
            || IsInputBlocked()
            || Focus.HasFocus(player)
            || Caster.IsActiveCasting
            || Caster.SegundoActivo
            || _chargeSpell == null
            || !Pergaminos.Knows(player, _chargeSpell.Id)
            || !Pergaminos.CanCast(player, _chargeSpell))
        {
            CancelCharge(player);
            return;
        }

        int quality = ObdatorRings.GetBestEquippedQuality(player);
        // Removing every ring mid-charge cancels it.
        if (quality <= 0)
        {
            CancelCharge(player);
            return;
        }
        // Releasing the key is the normal way a charge ends and the launch happens.
        if (!IsCastKeyHeld())
        {
            FinishCharge(player);
            return;
        }

        // Re-read every frame, so swapping rings moves both the cap and the HUD tick.
        _chargeQuality = quality;
        // Linear ramp up to this ring's cap at a constant rate.
        float elapsed = Time.time - _chargeStart;
        float maxForQuality = ChargeMaxForQuality(quality);
        // A quick tap (released before MinChargeTime) stays the plain x1 dash instead of an instant
        // max-strength launch. Holding past it ramps by elapsed time.
        float desired = Mathf.Min(
            maxForQuality,
            1f + Mathf.Max(0f, elapsed - MinChargeTime) * ChargeSpeed());

        // Mana cost is derived from what the charged launch actually takes: the multiplier above
        // the x1 dash is proportional to eitr.
        float baseCost = Mathf.Max(Caster.ManaCost(player, _chargeSpell) * ChargeManaCost(), 0.01f);
        // Total eitr that the desired multiplier needs. Example: mana cost 10 and charge cost 6
        // give baseCost 60; desired 1.4 then needs 0.4 × 60 = 24.
        float desiredCost = (desired - 1f) * baseCost;
        // Only the shortfall over what has already been paid is drawn. It is drawn only if the
        // spell's own mana cost still remains afterwards, so that the release can pay for it.
        // Otherwise nothing is drawn this frame.
        if (desiredCost > _chargePaid)
        {
            float need = desiredCost - _chargePaid;
            if (player.GetEitr() - Caster.ManaCost(player, _chargeSpell) >= need)
            {
                player.UseEitr(need);
                _chargePaid += need;
            }
        }

        // Derived from eitr actually paid, not from the desired value, so running short of eitr
        // stalls the ramp. Example: 24 paid of baseCost 60 gives 1.4.
        _chargeMult = Mathf.Min(1f + _chargePaid / baseCost, maxForQuality);
    }

    private static void FinishCharge(Player player)
    {
        // Takes a copy of the state and resets it before any check or call that might return early
        // or throw.
        Spell spell = _chargeSpell;
        int quality = _chargeQuality;
        float multiplier = _chargeMult;
        float paid = _chargePaid;
        _staffFreeCharging = false;
        _chargeSpell = null;
        _chargeQuality = 0;
        _chargePlayer = null;
        _chargePaid = 0f;
        _chargeMult = 1f;

        // Every failure before the spell payment refunds the eitr spent on the charge.
        if (player == null || spell == null || player.IsDead()) { Refund(player, paid); return; }
        quality = ObdatorRings.GetBestEquippedQuality(player); // re-read: the ring can change mid-charge
        if (quality <= 0 || !Pergaminos.Knows(player, spell.Id) || !Pergaminos.CanCast(player, spell))
        { Refund(player, paid); return; }
        if (Esperas.Restante(player, spell) > 0f) { Refund(player, paid); return; }
        try
        {
            // Pagar charges the spell's own cost; if that fails, the charge eitr is refunded.
            if (!spell.Pagar(player, out _)) { Refund(player, paid); return; }
        }
        catch (Exception ex)
        {
            Refund(player, paid);
            LogErrorOnce("Staff-free Wind Impulse payment failed: " + ex);
            return;
        }

        // Once the spell is paid, errors here are logged but nothing is refunded.
        try
        {
            UsoMagia.Lanzado(player, spell);
            Caster.PlayLaunchSound(player, spell);
            // The skill gain is a tenth of the spell's mana with a floor of 5: mana 30 gives 3,
            // and mana 2 gives 0.5.
            player.RaiseSkill(Escuelas.Skill(spell.School), Mathf.Max(spell.Mana, 5f) / 10f);
            ApplyJump(player, quality, multiplier);
            ApplyLaunchStatuses(player);
            CalvoDexPlugin.TrySpawnElementStrike(player);
        }
        catch (Exception ex)
        {
            LogErrorOnce("Staff-free Wind Impulse release failed: " + ex);
        }
    }

    /// <summary>
    /// The no-fall status is removed before being added so that it starts over on each launch.
    /// </summary>
    private static void ApplyLaunchStatuses(Player player)
    {
        SEMan seMan = player.GetSEMan();
        if (seMan == null) return;
        int noFallHash = StringExtensionMethods.GetStableHashCode(NoFallStatus);
        seMan.RemoveStatusEffect(noFallHash, false);
        seMan.AddStatusEffect(noFallHash, true, 0, 0f, -1);
        Fx.AddSE(player, DashStatus, 0f);
    }

    /// <summary>
    /// Example at quality 2: the cap is 3 and the jump maximum is 3.0, so a charge of 2 gives
    /// fraction 0.5 and factor 2.75, for 26 × 2.75 = 71.5 along the aim direction.
    /// </summary>
    private static void ApplyJump(Player player, int quality, float charge)
    {
        Vector3 aim = GameCamera.instance != null ? GameCamera.instance.transform.forward : Fx.AimDir(player);
        // The ramp rises to this ring's own cap; the multiplier scales within [1, cap] so the cap
        // is always the peak and the base is always the plain x1 dash.
        float maxForQuality = ChargeMaxForQuality(quality);
        float fraction = Mathf.InverseLerp(1f, maxForQuality, Mathf.Clamp(charge, 1f, maxForQuality));
        float factor = Mathf.Lerp(1f, JumpMaxForQuality(quality), fraction);
        // While levitating, the whole aim vector goes to the levitation impulse and no jump is
        // forced.
        if (Levitacion.Active) { Levitacion.Impulsar(aim * 26f * factor); return; }

        float upward = aim.y * 26f * factor + 4f;
        // On the ground and aiming flat or downward, upward speed is raised to at least 6 so the
        // player leaves the ground.
        if (player.IsOnGround() && aim.y < 0.15f) upward = Mathf.Max(upward, 6f);
        player.ForceJump(new Vector3(aim.x * 26f * factor, upward, aim.z * 26f * factor), false);
        // Adds horizontal-only inertia of 11 × factor on top of the forced jump.
        ImpulsoInercia.Lanzar(new Vector3(aim.x, 0f, aim.z) * 11f * factor);
    }

    private static void CancelCharge(Player player)
    {
        float paid = _chargePaid;
        _staffFreeCharging = false;
        _chargeSpell = null;
        _chargeQuality = 0;
        _chargePlayer = null;
        _chargePaid = 0f;
        _chargeMult = 1f;
        Refund(player, paid);
    }

    /// <summary>
    /// Only positive amounts are returned, so cancelling before any eitr was drained changes
    /// nothing.
    /// </summary>
    private static void Refund(Player player, float paid)
    {
        if (player != null && paid > 0f) player.AddEitr(paid);
    }

    /// <summary>
    /// Reads a static config field. Anything other than a ConfigEntry&lt;float&gt;, or a null
    /// field, returns the fallback.
    /// </summary>
    private static float ReadConfig(FieldInfo field, float fallback)
        => field != null && field.GetValue(null) is ConfigEntry<float> entry ? entry.Value : fallback;

    private static float ChargeSpeed() => ReadConfig(ChargeSpeedField, 0.4f);
    // Eitr cost per unit of charge multiplier above the plain x1 dash, as a multiple of the spell's mana cost.
    private static float ChargeManaCost() => ReadConfig(ChargeManaField, 6f);

    // Each ring's charge ramp reaches its own cap: x2 at base quality, stepping +1 per ring up to a
    // hard ceiling of x5 at max quality.
    private static float ChargeMaxForQuality(int quality) => 1f + Mathf.Clamp(quality, 1, MaxRingQuality);
    /// <summary>
    /// Quality 1 gives 2.5, and each quality step adds 0.5 up to 4.0 at quality 4.
    /// </summary>
    private static float JumpMaxForQuality(int quality) => 2.5f + 0.5f * (Mathf.Clamp(quality, 1, MaxRingQuality) - 1);

    /// <summary>
    /// Linear search that returns the first spell with the wind-impulse id, or null.
    /// </summary>
    private static Spell FindWindImpulse()
    {
        foreach (Spell spell in SpellBook.All)
            if (spell.Id == WindImpulseId) return spell;
        return null;
    }

    /// <summary>
    /// Down is true only on the press frame and starts a charge. Held is checked every frame to
    /// keep it going.
    /// </summary>
    private static bool IsCastKeyDown()
    {
        if (CalvoDexPlugin.IsHeadless) return false;
        return TryParseKey(CalvoDexPlugin.StaffFreeCastKey.Value, out KeyCode key, out bool alt)
            && Input.GetKeyDown(key)
            && (!alt || IsAltHeld());
    }

    private static bool IsCastKeyHeld()
    {
        if (CalvoDexPlugin.IsHeadless) return false;
        return TryParseKey(CalvoDexPlugin.StaffFreeCastKey.Value, out KeyCode key, out bool alt)
            && Input.GetKey(key)
            && (!alt || IsAltHeld());
    }

    // Accepts a plain key ("X") or a chord ("Alt+Comma").
    private static bool TryParseKey(string value, out KeyCode key, out bool alt)
    {
        // A case-insensitive "Alt+" prefix is removed and sets alt. The rest must parse, ignoring
        // case, to a KeyCode other than None. Example: "alt+comma" gives Comma with alt set.
        key = KeyCode.None;
        alt = false;
        if (string.IsNullOrEmpty(value)) return false;
        string text = value.Trim();
        if (text.StartsWith("Alt+", StringComparison.OrdinalIgnoreCase))
        {
            alt = true;
            text = text.Substring(4);
        }
        return Enum.TryParse(text, true, out key) && key != KeyCode.None;
    }

    private static bool IsAltHeld() => Input.GetKey(KeyCode.LeftAlt)
        || Input.GetKey(KeyCode.RightAlt)
        || Input.GetKey(KeyCode.AltGr);

    /// <summary>
    /// Headless counts as blocked. An exception from the reflected input check is ignored, and the
    /// UI checks below still apply.
    /// </summary>
    private static bool IsInputBlocked()
    {
        if (CalvoDexPlugin.IsHeadless) return true;
        if (!Application.isFocused || MTKeys.Bloqueadas || Caster.MenuOpen || ElementSelectorUi.IsMenuVisible) return true;
        try
        {
            if (CanTakeInputMethod != null && !(bool)CanTakeInputMethod.Invoke(null, null)) return true;
        }
        catch
        {
        }

        return Console.IsVisible()
            || Menu.IsVisible()
            || InventoryGui.IsVisible()
            || TextInput.IsVisible()
            || Minimap.IsOpen()
            || (Chat.instance != null && Chat.instance.HasFocus());
    }

    private static void LogErrorOnce(string message)
    {
        if (_errorLogged) return;
        _errorLogged = true;
        CalvoDexPlugin.Log.LogError(message);
    }
}
