/*
 * Startup and configuration checks. Loading writes every setting and registers one ring per
 * element. Batch mode runs headless, without the menu or the HUD. Old element values, and a cast
 * key that clashes with Toki Step, are migrated. Edits to the cfg are hot-reloaded.
 */
using System.Linq;
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class LoadAndConfigTests
    {
        [Fact]
        public void Load_WritesSettingsRegistersRingsAndReports()
        {
            // The root starts with no cfg, so every key seen in the loop below was written by the
            // host on load.
            string root = Root();
            string output = Run("state\n", "--root", root);

            Assert.Contains("[Info   :CalvoDex] CalvoDex loaded: patched WindImpulseVfx.Spawn (Mode=Add, rings + elemental VFX), landing effects and staff-free Wind Impulse (own charge/jump).", output);
            // Exactly five element rings are expected, with no Wind ring.
            foreach (string element in new[] { "Lightning", "Rock", "Fire", "Poison", "Ice" })
            {
                Assert.Contains("item ObdatorSilverRing" + element + ": Trinket", output);
            }
            string cfg = ConfigText(root);
            foreach (string key in new[] { "Enabled", "Mode", "Duration", "Radius", "Height", "Color", "AffectMk1Jump", "Damage", "DamageMin", "DamageMax",
                "SyncToOthers", "MenuKey", "SelectedElement", "DamageBonus", "DamageBonusPerLevel", "SecondTrinketSlot", "StaffFreeWindImpulse",
                "StaffFreeCastKey", "LandingBoom", "LandingHeight", "LandingRadius", "LandingThunder", "LandingThunderHeight", "LandingThunderRadius" })
            {
                // A leading newline makes sure each key starts its own line, so it cannot match as
                // the tail of a longer key.
                Assert.Contains("\n" + key + " = ", cfg);
            }
            Assert.Contains("Obdator_ElementMenuHost", output);
        }

        [Fact]
        public void BatchMode_RunsHeadlessWithoutMenuOrHud()
        {
            string output = Run("state\n", "--batchmode");

            Assert.Contains("landing effects; headless server mode (client input/UI disabled).", output);
            // Single requires exactly one "objects " line, and that line must not list the
            // client-only menu and HUD objects.
            string objects = output.Split('\n').Single(l => l.StartsWith("objects "));
            Assert.DoesNotContain("Obdator_ElementMenuHost", objects);
            Assert.DoesNotContain("Obdator_WindChargeHud", objects);
        }

        [Fact]
        public void Migration_RewritesOldElementAndClashingCastKey()
        {
            // Vent is the old Wind value; F under [Rings] clashes with the Toki Step key.
            string root = Root(Plugin("[General]\nSelectedElement = Vent\n\n[Rings]\nStaffFreeCastKey = F\n"));
            string output = Run("state\n", "--root", root);

            Assert.Contains("Migrated SelectedElement from Vent/Wind to Roche.", output);
            Assert.Contains("StaffFreeCastKey F conflicts with MT Toki Step; migrated to Alt+F.", output);
            // The French value Roche is reported internally as Rock.
            Assert.Contains("selected element Rock", output);
            Assert.Contains("SelectedElement = Roche", ConfigText(root));
            Assert.Contains("StaffFreeCastKey = Alt+F", ConfigText(root));
        }

        [Fact]
        public void Migration_FollowsTokiStepKeyAndSkipsHeadless()
        {
            // The Toki Step key is read from Paso in mushokutensei.magia.cfg, so with Paso = G the
            // cast key G is the one that clashes.
            string pasoG = Root(Plugin("[Rings]\nStaffFreeCastKey = G\n"), ("mushokutensei.magia.cfg", "[Teclas]\nPaso = G\n"));
            Assert.Contains("StaffFreeCastKey G conflicts with MT Toki Step; migrated to Alt+F.", Run("", "--root", pasoG));

            // Without that file, G does not clash and the cfg keeps it unchanged.
            string pasoF = Root(Plugin("[Rings]\nStaffFreeCastKey = G\n"));
            Assert.DoesNotContain("migrated to Alt+F", Run("", "--root", pasoF));
            Assert.Contains("StaffFreeCastKey = G", ConfigText(pasoF));

            // In batch mode the migration is skipped and the cfg still holds F.
            string headless = Root(Plugin("[Rings]\nStaffFreeCastKey = F\n"));
            Assert.DoesNotContain("migrated to Alt+F", Run("", "--root", headless, "--batchmode"));
            Assert.Contains("StaffFreeCastKey = F", ConfigText(headless));
        }

        [Fact]
        public void HotReload_TakesEditsOnceTheFileIsQuiet()
        {
            // Three edits are made in a row, then a one-second quiet period follows; the count
            // below requires a single reload that picks up all three.
            string output = Run("ring Ice 1\nenemy Wolf 0.3 0 0\nconfig General Mode Replace\nconfig General MenuKey F8\nconfig General SelectedElement Glace\nwait 1\ndash\npress F8\nwait 0.3\n");

            Assert.Equal(1, Count(output, "Config hot-reloaded (MenuKey=F8)."));
            // Only the reloaded Glace selection makes the Ice ring strike with frost.
            Assert.Contains("damage Wolf frost", After(output, "dash"));
            Assert.Contains("wheel active, alpha 1", After(output, "wait 0.3"));
        }
    }
}
