/*
 * Scripted falls from different heights, with an elemental ring worn, and checks of what the host
 * prints for each fall: the landing RPC, the spawned effects and the damage. A lower height
 * triggers the boom and a higher one the thunder; a one-second wait is needed between landings.
 */
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class LandingTests
    {
        /// <summary>
        /// The Feu selection makes the Fire ring active; a ring whose element is not selected does
        /// nothing.
        /// </summary>
        private static string Fire => Root(Plugin("[General]\nSelectedElement = Feu\n"));

        [Fact]
        public void FireLanding_BurstsAndHurtsAfterAHighFall()
        {
            // The wait clears the landing cooldown, so if the 8 m fall spawns nothing, that is
            // only because it is below the landing height.
            string output = Run("ring Fire 1\nenemy Wolf 3 0 0\nfall 12\nwait 1\nfall 8\n", "--root", Fire);
            string landing = After(output, "fall 12");

            Assert.Contains("routed RPC odin.obdator.zalnorio.mods.landing to everybody", landing);
            Assert.Contains("spawned vfx_sledge_iron_hit(Clone) at (0.0, 0.0, 0.0) scale 1 tint FF7A3C lifetime 5", landing);
            Assert.Contains("spawned fireball_explosion(Clone)", landing);
            Assert.Contains("spawned fx_sword_fire_hit(Clone)", landing);
            Assert.Contains("spawned sfx_sledge_iron_hit(Clone)", landing);
            // At quality 1 with default settings the landing hurts for 9.2, the same value as a
            // dash strike.
            Assert.Contains("damage Wolf fire 9.2", landing);
            Assert.DoesNotContain("spawned", After(output, "fall 8"));
        }

        [Fact]
        public void LightningLanding_ThunderReplacesBoomDamage()
        {
            // A thunder radius of 1 puts the Wolf at 3 units out of reach, so the thunder spawns
            // effects but deals no damage.
            string root = Root(Plugin("[General]\nLandingThunderRadius = 1\n"));
            string output = Run("ring Lightning 1\nenemy Wolf 3 0 0\nfall 12\nwait 1\nfall 25\n", "--root", root);

            string boom = After(output, "fall 12");
            Assert.Contains("spawned vfx_sledge_iron_hit(Clone)", boom);
            Assert.Contains("spawned sfx_sledge_iron_hit(Clone)", boom);
            // A 12 m fall clears the boom height but not the thunder height, which 25 m does
            // clear.
            Assert.DoesNotContain("fx_Lightning", boom);
            Assert.Contains("damage Wolf lightning", boom);

            string thunder = After(output, "fall 25");
            Assert.Contains("spawned fx_Lightning(Clone)", thunder);
            Assert.Contains("light Obdator_ElementFlash", thunder);
            Assert.DoesNotContain("damage Wolf", thunder);
        }

        [Fact]
        public void Landing_NeedsRingSettingsHeightAndCooldown()
        {
            // No root is passed and the default selection is not Rock, so the Rock ring stays
            // inactive.
            Assert.DoesNotContain("spawned", After(Run("ring Rock 1\nfall 30\n"), "fall 30"));
            Assert.DoesNotContain("spawned", After(Run("ring Lightning 1\nfall 30\n", "--root",
                Root(Plugin("[General]\nLandingBoom = false\nLandingThunder = false\n"))), "fall 30"));

            string noDamage = After(Run("ring Lightning 1\nenemy Wolf 1 0 0\nfall 12\n", "--root", Root(Plugin("[General]\nDamage = false\n"))), "fall 12");
            Assert.Contains("spawned vfx_sledge_iron_hit", noDamage);
            Assert.DoesNotContain("damage", noDamage);

            // Here LandingHeight (30) is above the 25 m fall, so the thunder does not fire even
            // though its own height of 10 is met.
            string thunderBelow = Run("ring Lightning 1\nfall 25\nwait 1\nfall 31\n", "--root",
                Root(Plugin("[General]\nLandingHeight = 30\nLandingThunderHeight = 10\n")));
            Assert.DoesNotContain("spawned", After(thunderBelow, "fall 25"));
            Assert.Contains("spawned fx_Lightning", After(thunderBelow, "fall 31"));

            // The second landing comes straight after the first and hits the cooldown; the third
            // comes after a one-second wait and fires again.
            string twice = Run("ring Lightning 1\nfall 12\nfall 12\nwait 1\nfall 12\n");
            Assert.Contains("routed RPC", After(twice, "fall 12", 1));
            Assert.DoesNotContain("routed RPC", After(twice, "fall 12", 2));
            Assert.Contains("routed RPC", After(twice, "fall 12", 3));
        }
    }
}
