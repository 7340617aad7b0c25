/*
 * Ring item registration and ring quality effects. The five element rings are built as craftable
 * trinkets from the EpicLoot SilverRing. Strike damage scales with quality and with the clamped
 * bonus settings. A second trinket slot is opened through ExtraSlotsCustomSlots slot 1.
 */
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class RingTests
    {
        /// <summary>
        /// The extra text is appended after the Feu selection, so a test can add a [Rings] section.
        /// </summary>
        private static string Fire(string extra = "") => Root(Plugin("[General]\nSelectedElement = Feu\n" + extra));

        [Fact]
        public void Rings_AreCraftableTrinketsWithNames()
        {
            string output = Run("");

            // The expected line covers the stats, the recipe cost with its per-level increases,
            // and the English and French names.
            Assert.Contains("item ObdatorSilverRingFire: Trinket, max quality 4, weight 0.1, stack 1, durability off; recipe 1 at forge level 2 (repair forge): "
                + "Silver 20 +5/level, Ruby 2 +1/level, SurtlingCore 5 +1/level, Coal 20 +5/level; "
                + "English \"Obdator Silver Ring — Fire\", French \"Bague en argent de Obdator — Feu\"", output);
            Assert.Contains("item ObdatorSilverRingIce: Trinket, max quality 4", output);
            Assert.Contains("item SilverRing: Utility, max quality 1, weight 0.3, name $item_silverring", output);

            // Without the SilverRing prefab, an error is logged and no Obdator ring is registered.
            string missing = Run("", "--without", "SilverRing");
            Assert.Contains("[Error  :CalvoDex] EpicLoot SilverRing prefab not found; Obdator rings are disabled.", missing);
            Assert.DoesNotContain("item Obdator", missing);
        }

        [Fact]
        public void RingQuality_RaisesTheStrikeDamage()
        {
            // Quality 4 strikes for 12.8 against 9.2 at quality 1, so three extra levels add 3.6.
            Assert.Contains("damage Wolf fire 12.8", Run("ring Fire 4\nenemy Wolf 0.3 0 0\ndash\n", "--root", Fire()));
            // When two Fire rings are worn, the higher quality decides the damage.
            Assert.Contains("damage Wolf fire 12.8", Run("ring Fire 1\nring Fire 4\nenemy Wolf 0.3 0 0\ndash\n", "--root", Fire()));
            // A Rock ring does nothing while Feu is selected, even at quality 4.
            string rockOnly = After(Run("ring Rock 4\nenemy Wolf 0.3 0 0\ndash\n", "--root", Fire()), "dash");
            Assert.DoesNotContain("damage", rockOnly);
            Assert.DoesNotContain("fireball_explosion", rockOnly);
        }

        [Fact]
        public void DamageBonus_IsClampedToItsRange()
        {
            // DamageBonus = 2 raises the quality 1 strike from 9.2 to 16.
            Assert.Contains("damage Wolf fire 16", Run("ring Fire 1\nenemy Wolf 0.3 0 0\ndash\n", "--root", Fire("\n[Rings]\nDamageBonus = 2\n")));
            // A negative per-level bonus is clamped, so quality 4 falls back to the quality 1
            // value of 9.2.
            Assert.Contains("damage Wolf fire 9.2", Run("ring Fire 4\nenemy Wolf 0.3 0 0\ndash\n", "--root", Fire("\n[Rings]\nDamageBonusPerLevel = -1\n")));
        }

        [Fact]
        public void SecondSlot_TakesTrinketsAndKeepsWhatItTookBefore()
        {
            // Custom slot 1 is enabled and lists only SilverRing.
            string root = Root(("shudnal.ExtraSlotsCustomSlots.cfg", "[Custom slot 1]\nEnabled = true\nItem list = SilverRing\n"));
            string output = Run("ring Fire 2\nstate\n", "--root", root);

            Assert.Contains("Second trinket slot enabled through ExtraSlotsCustomSlots custom slot 1.", output);
            // The Obdator ring is accepted by the slot even though it is not a listed slot item.
            Assert.Contains("worn ObdatorSilverRingFire quality 2: custom slot 1 takes it True, custom slot item False", output);
            Assert.Contains("item SilverRing quality 1: custom slot 1 takes it True, custom slot item True", output);
        }

        [Fact]
        public void SecondSlot_ReportsDisabledMissingOrOff()
        {
            // With the default root, slot 1 is not enabled; a warning is logged, but the slot
            // still accepts the ring.
            string disabled = Run("ring Fire 2\nstate\n");
            Assert.Contains("[Warning:CalvoDex] ExtraSlotsCustomSlots custom slot 1 is disabled; set Enabled=true in shudnal.ExtraSlotsCustomSlots.cfg.", disabled);
            Assert.Contains("custom slot 1 takes it True", disabled);

            Assert.Contains("ExtraSlotsCustomSlots not installed; second trinket slot disabled.", Run("", "--no-extraslots"));

            // With SecondTrinketSlot off, there is no warning and the slot refuses the ring.
            string off = Run("ring Fire 2\nstate\n", "--root", Root(Plugin("[Rings]\nSecondTrinketSlot = false\n")));
            Assert.DoesNotContain("ExtraSlotsCustomSlots custom slot 1", off);
            Assert.Contains("custom slot 1 takes it False", off);
        }
    }
}
