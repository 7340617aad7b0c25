/*
 * Element wheel checks. The menu key opens the wheel, frees the cursor and stops mouse look.
 * Clicking an element saves it to the cfg at once, and the wheel fades out and relocks the cursor.
 * The tests also cover the menu key fallback, blocking while a text input is open, and the
 * generated icon textures.
 */
using Xunit;
using static CalvoDex.Tests.HostRun;

namespace CalvoDex.Tests
{
    public class WheelTests
    {
        [Fact]
        public void Wheel_OpensSelectsSavesAndCloses()
        {
            string root = Root();
            string output = Run("ring Fire 1\nenemy Wolf 0.3 0 0\npress Semicolon\nwait 0.2\nclick Feu\nwait 0.5\ndash\n", "--root", root);

            // The opening state can be printed over both commands, so their sections are joined
            // before checking.
            string open = After(output, "press Semicolon") + After(output, "wait 0.2");
            Assert.Contains("cursor None visible True", open);
            Assert.Contains("mouse look (0, 0)", open);
            // The hub starts on Foudre, which matches the default Lightning selection.
            Assert.Contains("wheel active, alpha 1, hub Foudre", open);
            Assert.Contains("wheel active, alpha 1, hub Feu", After(output, "click Feu"));
            Assert.Contains("SelectedElement = Feu", ConfigText(root));
            string closed = After(output, "wait 0.5");
            // Half a second after the click, the wheel has faded out and closed, and the cursor is
            // locked again.
            Assert.Contains("wheel inactive, alpha 0, hub Feu", closed);
            Assert.Contains("cursor Locked visible False", closed);
            Assert.Contains("damage Wolf fire", After(output, "dash"));
        }

        [Fact]
        public void MenuKey_FallsBackAndIsIgnoredWhileTyping()
        {
            // A valid MenuKey replaces the default Semicolon key rather than adding to it.
            string f9 = Run("press Semicolon\npress F9\n", "--root", Root(Plugin("[General]\nMenuKey = F9\n")));
            Assert.DoesNotContain("wheel active", After(f9, "press Semicolon"));
            Assert.Contains("wheel active", After(f9, "press F9"));

            // An unknown key name falls back to Semicolon.
            Assert.Contains("wheel active", After(Run("press Semicolon\n", "--root", Root(Plugin("[General]\nMenuKey = NoSuchKey\n"))), "press Semicolon"));

            // While a text input is open, the key is ignored; the click then finds no button and
            // the selection stays Lightning.
            string typing = Run("textinput open\npress Semicolon\nclick Feu\nstate\n");
            Assert.DoesNotContain("wheel active", After(typing, "press Semicolon"));
            Assert.Contains("no active button Feu", typing);
            Assert.Contains("selected element Lightning", typing);
        }

        [Fact]
        public void Icons_AreTintedDiscsWithWhiteGlyphs()
        {
            string output = Run("state\n");

            Assert.Contains("icon Element_Fire Obdator_ElementIcon_Fire 128x128, corner alpha 0, white pixels", output);
            // The Fire disc colour FE793C is close to the FF7A3C strike tint but not identical.
            Assert.Contains(", disc FE793C", output);
            // Element icons must contain a white glyph; only the hub has none.
            Assert.DoesNotContain("white pixels 0, disc FE", output);
            Assert.Contains("icon Hub Obdator_ElementHub 128x128, corner alpha 0, white pixels 0, disc 191C24", output);
        }
    }
}
