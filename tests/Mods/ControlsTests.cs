/*
 * Checks two control mods. InputUtils supplies sprite icons in the hints after a pad button press.
 * Terminal Scroll Patch moves the game's scroll bar by one Notch per wheel step while Alt is held.
 */
using System.Linq;
using Xunit;

namespace ClickableTerminal.Tests;

// J6 and J19 with their mods: InputUtils' icons for the pad's buttons, Terminal Scroll Patch scrolling the game's text.
public class ControlsTests
{
    [Fact]
    public void WithInputUtilsTheHintsDrawThePadsButtons()
    {
        var game = With.AtMenu();
        game.Do("click STORE");
        game.Do("pad rb");
        Assert.Contains(game.Drawn(), text => text.text.Contains("<sprite name=\"pad0\""));
    }

    [Fact]
    public void WithTerminalScrollPatchItScrollsAndIsHandedTheTerminal()
    {
        var game = With.Start("Terminal Scroll Patch");
        // The patch's type is reached by reflection through its assembly-qualified name, and so
        // are its Notch field and Searches property.
        System.Type patch = System.Type.GetType("TerminalRelativeScroll.TerminalScrollPatch, TerminalScrollPatch");
        float Notch = (float)patch.GetField("Notch").GetValue(null);
        int Searches() => (int)patch.GetProperty("Searches").GetValue(null);
        game.Do("store");
        game.Do("key LeftAlt");
        game.Terminal.scrollBarVertical.value = 1;
        try
        {
            game.Do("wheel -1");
            // Starting from 1, one notch down leaves 1 - Notch, compared to 3 decimals.
            Assert.Equal(1 - Notch, game.Terminal.scrollBarVertical.value, 3);
            // Zero searches means the patch was handed the terminal and never looked for it.
            Assert.Equal(0, Searches());
        }
        finally { game.Do("key LeftAlt"); }
    }
}
