using System.Linq;
using TerminalRelativeScroll;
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
        game.Do("store");
        game.Do("key LeftAlt");
        game.Terminal.scrollBarVertical.value = 1;
        try
        {
            game.Do("wheel -1");
            Assert.Equal(1 - TerminalScrollPatch.Notch, game.Terminal.scrollBarVertical.value, 3);
            Assert.Equal(0, TerminalScrollPatch.Searches);
        }
        finally { game.Do("key LeftAlt"); }
    }
}
