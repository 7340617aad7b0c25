/*
 * Tests the Norse FX fallback. It replaces a missing vanilla landing effect with a bundled boom
 * and a 3D sound, and turning it off falls back to the plain lightning burst.
 */
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class NorseFxTests
    {
        [Fact]
        public void NorseBoom_StandsInForAMissingSledgeImpact()
        {
            string root = Root();
            // "--without" hides the vanilla sledge impact prefab, which forces the fallback path.
            string output = Run("ring Lightning 1\nfall 12\n", "--root", root, "--without", "vfx_sledge_iron_hit");

            Assert.Contains("Norse FX module: 1 selected effect(s), bundle found.", output);
            // The [Norse FX] section is written on load and is enabled by default.
            Assert.Contains("[Norse FX]\n\n## Use the selected VFX/SFX", ConfigText(root));
            Assert.Contains("Enabled = true", ConfigText(root));
            string landing = After(output, "fall 12");
            Assert.Contains("Vanilla VFX not found: vfx_sledge_iron_hit (using Norse fallback)", landing);
            Assert.Contains("spawned LandingLightningBoom(Clone) at (0.0, 0.0, 0.0) scale 1 lifetime 3", landing);
            Assert.Contains("spawned Obdator_NorseSfx_norse.landing.lightning_boom at (0.0, 0.0, 0.0) scale 1 lifetime 0.1 audio 3D True playing True", landing);
            Assert.DoesNotContain("fx_Lightning", landing);
            // On quit, every spawned object and bundle is released and the config watcher is
            // stopped.
            Assert.Contains("quit: 0 object(s) left, 0 bundle(s) loaded, config watcher stopped", output);
        }

        [Fact]
        public void NorseFxOff_FallsBackToThePlainLightningBurst()
        {
            // With the module disabled, the missing sledge impact gives way to fx_Lightning and
            // the flash light instead.
            string landing = After(Run("ring Lightning 1\nfall 12\n", "--root", Root(Plugin("[Norse FX]\nEnabled = false\n")), "--without", "vfx_sledge_iron_hit"), "fall 12");

            Assert.DoesNotContain("LandingLightningBoom", landing);
            Assert.Contains("spawned fx_Lightning(Clone)", landing);
            Assert.Contains("light Obdator_ElementFlash", landing);
        }
    }
}
