/*
 * Dash strike checks. A dash with an active ring spawns the element's effects around the player,
 * sends the spawn RPC and damages hostiles in range. Tamed, player, trader and friendly targets
 * are skipped. The tests cover Add versus Replace mode, the AffectMk1Jump switch, the per-element
 * prefabs, tints and damage types, the Color override, sync and headless behaviour.
 */
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class StrikeTests
    {
        /// <summary>
        /// Near and Pet stand 0.3 units away, Far stands 3 units away, and Pet is tamed, so only
        /// Near is a valid target at quality 1.
        /// </summary>
        private const string Enemies = "skill 50\nenemy Near 0.3 0 0\nenemy Far 3 0 0\nenemy Pet 0 0 0.3 tamed\n";

        [Fact]
        public void Dash_StrikesTheNearHostileWithLightning()
        {
            string dash = After(Run("ring Lightning 1\n" + Enemies + "dash\n"), "dash");

            Assert.Contains("spawned MT_WindImpulseVfx", dash);
            Assert.Contains("routed RPC odin.obdator.zalnorio.mods.spawn to everybody", dash);
            foreach (string prefab in new[] { "fx_Lightning", "fx_chainlightning_hit", "lightningAOE" })
            {
                Assert.Contains("spawned " + prefab + "(Clone) at (0.0, 0.0, 0.0) scale", dash);
            }
            Assert.Contains("tint 59BFFF", dash);
            Assert.Contains("light Obdator_ElementFlash Point 59BFFF", dash);
            // Near loses 39.1 of its 100 health at skill 50 and is staggered.
            Assert.Contains("damage Near lightning 39.1 stagger 1, health 60.9", dash);
            Assert.DoesNotContain("damage Far", dash);
            Assert.DoesNotContain("damage Pet", dash);
        }

        [Fact]
        public void Quality3_ReachesLandingRadiusButNeverFriends()
        {
            // The player, trader and friendly targets all stand at 0.3, well inside range, so only
            // their flags keep them from being hit.
            string dash = After(Run("ring Lightning 3\n" + Enemies + "enemy Viking 0.3 0 0 player\nenemy Haldor 0.3 0 0 trader\nenemy Dwarf 0.3 0 0 friendly\ndash\n"), "dash");

            Assert.Contains("damage Near lightning", dash);
            // At quality 3 the strike reaches Far at 3 units, the same reach as the landing
            // radius.
            Assert.Contains("damage Far lightning", dash);
            foreach (string spared in new[] { "Pet", "Viking", "Haldor", "Dwarf" })
            {
                Assert.DoesNotContain("damage " + spared, dash);
            }
        }

        [Fact]
        public void Modes_WindShowsUnlessTheReplacingStrikeSpawns()
        {
            // In Replace mode, the wind effect is left out only when an element strike actually
            // spawns.
            string replace = Root(Plugin("[General]\nMode = Replace\n"));
            string withRing = After(Run("ring Lightning 1\n" + Enemies + "dash\n", "--root", replace), "dash");
            Assert.DoesNotContain("MT_WindImpulseVfx", withRing);
            Assert.Contains("spawned fx_Lightning", withRing);

            foreach (string root in new[] { replace, Root() })
            {
                // Without a ring, both modes still show the wind effect and nothing is struck.
                string bare = After(Run(Enemies + "dash\n", "--root", root), "dash");
                Assert.Contains("spawned MT_WindImpulseVfx", bare);
                Assert.DoesNotContain("damage", bare);
                Assert.DoesNotContain("fx_Lightning", bare);
            }
        }

        [Fact]
        public void Mk1Jump_StrikesOnlyWhenAffectMk1Jump()
        {
            // AffectMk1Jump is off by default, so the Mk1 jump shows the wind effect only.
            string off = After(Run("ring Lightning 1\n" + Enemies + "mk1jump\n"), "mk1jump");
            Assert.Contains("spawned MT_WindImpulseVfx", off);
            Assert.DoesNotContain("damage", off);

            // Even at quality 3, which reaches Far on a dash, the Mk1 jump strike does not hit
            // Far.
            string on = After(Run("ring Lightning 3\n" + Enemies + "mk1jump\n", "--root", Root(Plugin("[General]\nAffectMk1Jump = true\n"))), "mk1jump");
            Assert.Contains("spawned fx_Lightning", on);
            Assert.Contains("damage Near lightning", on);
            Assert.DoesNotContain("damage Far", on);
        }

        [Fact]
        public void Elements_UseTheirOwnPrefabsTintAndDamage()
        {
            (string selected, string ring, string prefab, string tint, string damage)[] elements =
            {
                ("Roche", "Rock", "vfx_RockHit", "B08A5A", "blunt 9.2 stagger 2"),
                ("Feu", "Fire", "fireball_explosion", "FF7A3C", "fire 9.2 stagger 1"),
                ("Poison", "Poison", "vfx_BombBlob_explode_poison", "8BD450", "poison 9.2 stagger 1"),
                ("Glace", "Ice", "vfx_BombBlob_explode_frost", "9FE8FF", "frost 9.2 stagger 1")
            };
            // The French selection must match the ring worn; at quality 1 every prefab spawns at
            // scale 1.82 with its own tint.
            foreach (var e in elements)
            {
                string dash = After(Run("ring " + e.ring + " 1\nenemy Near 0.3 0 0\ndash\n", "--root", Root(Plugin("[General]\nSelectedElement = " + e.selected + "\n"))), "dash");
                Assert.Contains("spawned " + e.prefab + "(Clone) at (0.0, 0.0, 0.0) scale 1.82 tint " + e.tint, dash);
                // Rock deals blunt damage with stagger 2, and the other elements stagger 1.
                Assert.Contains("damage Near " + e.damage, dash);
            }

            Assert.Contains("fx_Lightning(Clone) at (0.0, 0.0, 0.0) scale 1.82 tint FF0000",
                Run("ring Lightning 1\ndash\n", "--root", Root(Plugin("[General]\nColor = FF0000\n"))));
            // "F0" is not a valid colour, so the tint falls back to the Lightning default of
            // 59BFFF.
            Assert.Contains("fx_Lightning(Clone) at (0.0, 0.0, 0.0) scale 1.82 tint 59BFFF",
                Run("ring Lightning 1\ndash\n", "--root", Root(Plugin("[General]\nColor = F0\n"))));
        }

        [Fact]
        public void Sync_RoutesToEverybodyUnlessOffAndHeadlessDrawsNothing()
        {
            // With sync off, no RPC is sent, but the effects and damage still happen locally.
            string local = After(Run("ring Lightning 1\n" + Enemies + "dash\n", "--root", Root(Plugin("[General]\nSyncToOthers = false\n"))), "dash");
            Assert.DoesNotContain("routed RPC", local);
            Assert.Contains("spawned fx_Lightning", local);
            Assert.Contains("damage Near lightning", local);

            // Headless mode still routes the RPC and deals damage, but it draws no effects.
            string headless = After(Run("ring Lightning 1\n" + Enemies + "dash\n", "--batchmode"), "dash");
            Assert.Contains("routed RPC odin.obdator.zalnorio.mods.spawn to everybody", headless);
            Assert.DoesNotContain("fx_Lightning", headless);
            Assert.Contains("damage Near lightning", headless);
        }
    }
}
