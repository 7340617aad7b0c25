/*
 * Tests the staff-free Wind Impulse, cast by holding LeftAlt+F. The hold time and the ring quality
 * set the charge, and the charge sets the eitr cost and the launch velocity. The HUD shows the
 * fill against a cap tick. The cast needs a ring, Alt, eitr and an elapsed cooldown, and removing
 * the ring mid-charge refunds the eitr.
 */
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class StaffFreeTests
    {
        [Fact]
        public void ChargedCast_PaysLaunchesAndStrikes()
        {
            string hold = After(Run("ring Lightning 2\nenemy Wolf 0.3 0 0\nhold LeftAlt+F 1.5\n"), "hold LeftAlt+F 1.5");

            Assert.Contains("eitr 60.48", hold);
            Assert.Contains("velocity (0.0, 6.0, 38.8)", hold);
            Assert.Contains("inertia (0.0, 0.0, 16.4)", hold);
            Assert.Contains("statuses MT_ImpulsoViento, MT_ImpulsoCarrera", hold);
            Assert.Contains("spawned fx_Lightning(Clone)", hold);
            Assert.Contains("damage Wolf lightning", hold);
            Assert.Contains("skill raised 1", hold);
            // Alt+F does not count as a Toki Step, while plain F does.
            Assert.DoesNotContain("toki steps", hold);
        }

        [Fact]
        public void ChargeHud_ShowsFillAndTheRingCapWhileHeld()
        {
            string output = Run("ring Fire 3\nhold LeftAlt+F 2.5\n");

            // The cap tick for quality 3 is 0.75 and for quality 1 it is 0.25, and the bar is
            // hidden again once the key is released.
            Assert.Contains("hud bar fill up to 0.22, cap tick 0.75, now hidden", After(output, "hold LeftAlt+F 2.5"));
            Assert.DoesNotContain("hud bar", After(output, "ring Fire 3"));
        }

        [Fact]
        public void TapAndQuality_SetTheLaunchStrength()
        {
            // A 0.1 s tap costs 10 of the starting 100 eitr and launches at 26.
            string tap = After(Run("ring Rock 4\nhold LeftAlt+F 0.1\n"), "hold LeftAlt+F 0.1");
            Assert.Contains("eitr 90", tap);
            Assert.Contains("velocity (0.0, 6.0, 26.0)", tap);

            // With 1000 eitr the cost never limits the charge, so the 5 s hold stops at the
            // quality 1 cap of 0.25, costs 70 and launches at 65.
            string capped = After(Run("ring Rock 1\neitr 1000\nhold LeftAlt+F 5\n"), "hold LeftAlt+F 5");
            Assert.Contains("hud bar fill up to 0.25, cap tick 0.25", capped);
            Assert.Contains("eitr 930", capped);
            Assert.Contains("velocity (0.0, 6.0, 65.0)", capped);
        }

        [Fact]
        public void Cast_IsGatedByRingAltEitrAndCooldown()
        {
            Assert.DoesNotContain("velocity", After(Run("hold LeftAlt+F 1\n"), "hold LeftAlt+F 1"));

            string plainF = After(Run("ring Rock 1\nhold F 1\n"), "hold F 1");
            Assert.Contains("toki steps 1", plainF);
            Assert.DoesNotContain("velocity", plainF);

            // With only 15 eitr, the charge is limited by what can be paid: 0.44 eitr is left and
            // the launch reaches 28.
            string low = After(Run("ring Rock 2\neitr 15\nhold LeftAlt+F 2\n"), "hold LeftAlt+F 2");
            Assert.Contains("eitr 0.44", low);
            Assert.Contains("velocity (0.0, 6.0, 28.0)", low);

            Assert.Contains("message \"You are exhausted and can't cast.\"", Run("ring Rock 1\neitr 0\nhold LeftAlt+F 1\n"));

            // The second tap lands inside the cooldown and shows the remaining seconds instead of
            // casting.
            string again = Run("ring Rock 1\nhold LeftAlt+F 0.1\nhold LeftAlt+F 0.1\n");
            Assert.Contains("message \"Wind Impulse: 3 s\"", After(again, "hold LeftAlt+F 0.1", 2));
        }

        [Fact]
        public void RingTakenOff_CancelsAndRefundsTheCharge()
        {
            // The ring is taken off during the 1.5 s hold, so nothing is launched and eitr is back
            // at 100.
            string output = Run("ring Ice 4\nhold LeftAlt+F 1.5 unequip\nstate\n");

            string hold = After(output, "hold LeftAlt+F 1.5 unequip");
            Assert.Contains("now hidden", hold);
            Assert.DoesNotContain("velocity", hold);
            Assert.Contains("eitr 100 skill", After(output, "state"));
        }
    }
}
