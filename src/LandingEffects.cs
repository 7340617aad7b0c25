/*
 * Turns a landing after a fall into element-specific landing effects. Lightning has two
 * independent visuals: the boom and a high-fall thunder strike that needs a taller fall. Other
 * elements get one landing effect with their own tint and the impact sound. Thunder damage is a
 * separate call that skips the graphics check, so it can run where nothing is drawn.
 */
using UnityEngine;

namespace CalvoDex
{
    internal static class LandingEffects
    {
        internal static void Spawn(Element element, Vector3 position, float fallHeight)
        {
            // Nothing is spawned without a graphics device.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }

            if (!CalvoDexPlugin.Enabled.Value)
            {
                return;
            }

            try
            {
                // Lightning returns here whatever the LandingBoom setting is, so turning off
                // LandingBoom does not block its thunder.
                if (element == Element.Lightning)
                {
                    if (CalvoDexPlugin.LandingBoom.Value)
                    {
                        LandingBoom.Spawn(position, fallHeight);
                    }

                    if (CalvoDexPlugin.LandingThunder.Value)
                    {
                        LandingThunder.Spawn(position, fallHeight);
                    }

                    return;
                }

                if (!CalvoDexPlugin.LandingBoom.Value)
                {
                    return;
                }

                var def = ElementRegistry.Get(element);
                if (!def.Implemented)
                {
                    return;
                }

                // Uses LandingRadius, not the cast Radius, with the element's own tint.
                ElementFx.SpawnLanding(element, position, CalvoDexPlugin.Duration.Value,
                    CalvoDexPlugin.LandingRadius.Value, def.Tint);
                LandingBoom.PlayImpactSound(position);
            }
            catch (System.Exception ex)
            {
                CalvoDexPlugin.Log?.LogWarning("Landing effect failed: " + ex.Message);
            }
        }
    }

    internal static class LandingThunder
    {
        /// <summary>
        /// The effective threshold is the larger of the two heights; with LandingThunderHeight 20
        /// and LandingHeight 25, a 22 m fall does not count.
        /// </summary>
        internal static bool IsAboveThreshold(float fallHeight)
        {
            float threshold = Mathf.Max(CalvoDexPlugin.LandingThunderHeight.Value, CalvoDexPlugin.LandingHeight.Value);
            return fallHeight >= threshold;
        }

        internal static void Spawn(Vector3 position, float fallHeight)
        {
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }

            if (!CalvoDexPlugin.Enabled.Value || !CalvoDexPlugin.LandingThunder.Value)
            {
                return;
            }

            if (!IsAboveThreshold(fallHeight))
            {
                return;
            }

            try
            {
                ElementFx.Spawn(Element.Lightning, position, CalvoDexPlugin.Duration.Value,
                    CalvoDexPlugin.Radius.Value, CalvoDexPlugin.Height.Value,
                    CalvoDexPlugin.ParseColor(CalvoDexPlugin.ColorHex.Value));
            }
            catch (System.Exception ex)
            {
                CalvoDexPlugin.Log?.LogWarning("Landing thunder VFX failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Requires Enabled, LandingThunder and Damage all to be on, plus the same height
        /// threshold. DamageEnemiesAt still returns without effect if no Lightning ring is worn.
        /// </summary>
        internal static void Damage(Player player, Vector3 position, float fallHeight)
        {
            if (player == null)
            {
                return;
            }

            if (!CalvoDexPlugin.Enabled.Value || !CalvoDexPlugin.LandingThunder.Value || !CalvoDexPlugin.Damage.Value)
            {
                return;
            }

            if (!IsAboveThreshold(fallHeight))
            {
                return;
            }

            try
            {
                CalvoDexPlugin.DamageEnemiesAt(player, position, CalvoDexPlugin.LandingThunderRadius.Value, Element.Lightning);
            }
            catch (System.Exception ex)
            {
                CalvoDexPlugin.Log?.LogWarning("Landing thunder damage failed: " + ex.Message);
            }
        }
    }
}
