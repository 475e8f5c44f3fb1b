/*
 * Store tests open the store from the main menu and click its sidebar, cart, order, saved-cart and
 * settings buttons, checking credits, dropship places and the screen; the rest call the store's
 * rules directly. Cart and SavedCarts are static and Play.Start doesn't reset them, so tests that
 * leave items in the cart clear it, and one test clears the saved-cart cache by reflection. Other
 * tests cover DropshipLimit, read from the game's own check under a Harmony transpiler, and
 * ItemCategories, worked out from the settings, an item's class, its name and its members.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ClickableTerminal.Tests;

// J9 to J11: the store, its cart and saved carts, its confirmations, decorations on offer; and the rules under them.
public class StoreTests
{
    [Fact]
    public void TheCartOrdersWhatItHolds()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        game.Do("click [+]");
        game.Do("click [+]");
        // Two items are held out of the dropship's twelve places.
        Play.Shows(game, "2 / 12");
        game.Do("click ORDER");
        Play.Shows(game, "ORDER PLACED");
        // Starting credits are 60 and the two items cost 50 together, leaving 10.
        Assert.Equal(60 - 50, game.Terminal.groupCredits);
        Assert.Equal(2, game.Terminal.numberOfItemsInDropship);
    }

    [Fact]
    public void AnOrderTheCreditsCannotCoverStaysInTheCart()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        game.Do("click [+]");
        game.Do("click [+]");
        // Credits are cut to 30 after the items are added, so ORDER fails and the cart keeps both.
        game.Terminal.groupCredits = 30;
        game.Do("click ORDER");
        Play.Shows(game, "NOT ORDERED (still in the cart)");
        Assert.Equal(30, game.Terminal.groupCredits);
        Assert.Equal(2, Cart.Count);
        Cart.Clear();
    }

    [Fact]
    public void TheSidebarLeavesOutTheHiddenSections()
    {
        var game = Play.AtMenu();
        // Lower case and a space after the comma still hide SUITS and VEHICLES, while DECORATIONS
        // stays.
        Settings.HiddenStoreCategories.Value = "suits, Vehicles";
        game.Do("click STORE");
        Play.Shows(game, "DECORATIONS");
        Play.Hides(game, "SUITS");
        Play.Hides(game, "VEHICLES");
    }

    [Fact]
    public void BuyNowOrdersThePickedItemAfterItsWindow()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        game.Do("click BUY NOW");
        // BUY in the window orders the picked item, the flashlight, costing 15 of the 60 credits.
        game.Do("click BUY");
        Play.Shows(game, "ORDER: FLASHLIGHT");
        Assert.Equal(60 - 15, game.Terminal.groupCredits);
    }

    [Fact]
    public void ASavedCartIsKeptAcrossStartsAndLoadsIntoTheCart()
    {
        string root = Path.Combine(Path.GetTempPath(), "ClickableTerminalTests", System.Guid.NewGuid().ToString("N"));
        var game = Play.Start(root);
        // Play.Start was used instead of AtMenu, so the menu is opened by hand.
        game.Do("help");
        game.Do("click STORE");
        game.Do("click [+]");
        game.Do("click VIEW ALL");
        game.Do("click SAVE CART");
        game.Do("lights");
        Play.Shows(game, "Saved as \"lights\".");
        Cart.Clear();
        // One line has no bar and one has an empty name before its bar; after the restart only
        // "lights" is listed, so both are skipped.
        File.AppendAllText(Path.Combine(root, "BepInEx", "config", "dev.seldatec.ClickableTerminal.carts.txt"), "no bar here\n|Shovel=1\n");
        // The cached list is emptied so the next read goes back to the file.
        typeof(SavedCarts).GetField("all", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);

        game = Play.Start(root);
        game.Do("help");
        game.Do("click STORE");
        game.Do("click SAVED CARTS");
        Assert.Single(SavedCarts.All);
        game.Do("click LOAD");
        Play.Shows(game, "1 / 12");
        // The cart is emptied before the delete so no item carries into the next test.
        Cart.Clear();
        game.Do("click X");
        game.Do("click DELETE");
        Play.Shows(game, "Delete the saved cart \"lights\"?");
        game.Do("click DELETE");
        Assert.Empty(SavedCarts.All);
    }

    [Fact]
    public void HidingAnItemInTheStoreSettingsWritesIt()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        game.Do("click SETTINGS");
        game.Do("click HIDE");
        // The first HIDE button belongs to the flashlight; SHOW removes it again, leaving the
        // setting empty.
        Assert.Equal("Flashlight", Settings.HiddenItems.Value);
        game.Do("click SHOW");
        Assert.Equal("", Settings.HiddenItems.Value);
    }

    [Fact]
    public void NoDecorationsOnOfferLeavesTheGamesOwnChoice()
    {
        var game = Play.AtMenu();
        Settings.DecorationsOnOffer.Value = 0;
        // At 0, the game's own rotation stands, giving four or five decorations.
        game.Terminal.RotateShipDecorSelection();
        Assert.InRange(game.Terminal.ShipDecorSelection.Count, 4, 5);
    }

    [Fact]
    public void DecorationsOnOfferPicksThatManyFromTheRoundsSeed()
    {
        var game = Play.AtMenu();
        Settings.DecorationsOnOffer.Value = 3;
        // Setting the seed then rotating gives a selection; sorting the names makes the comparison
        // ignore order.
        string[] Rotation(int seed)
        {
            StartOfRound.Instance.randomMapSeed = seed;
            game.Terminal.RotateShipDecorSelection();
            return game.Terminal.ShipDecorSelection.Select(node => node.creatureName).OrderBy(name => name).ToArray();
        }
        string[] first = Rotation(1), second = Rotation(2);
        Assert.Equal(3, first.Length);
        Assert.Equal(3, second.Length);
        // Seeds 1 and 2 give different picks, and seed 1 again repeats its first pick.
        Assert.NotEqual(first, second);
        Assert.Equal(first, Rotation(1));
    }

    [Fact]
    public void TheCartKeepsWithinTheCreditsAndTheDropshipsPlaces()
    {
        var game = Play.AtMenu();
        Terminal terminal = game.Terminal;
        int flashlight = System.Array.FindIndex(terminal.buyableItemsList, item => item.itemName == "Flashlight");
        int pro = System.Array.FindIndex(terminal.buyableItemsList, item => item.itemName == "Pro-flashlight");
        Assert.True(Cart.Add(terminal, pro));
        Assert.True(Cart.Add(terminal, pro));
        Assert.False(Cart.Add(terminal, flashlight));   // $65 of $60
        terminal.groupCredits = 10000;
        // With 10 already in the dropship and 2 in the cart, all 12 places are taken, so a third
        // item is refused even with ample credits.
        terminal.numberOfItemsInDropship = 10;
        Assert.False(Cart.Add(terminal, flashlight));
        Cart.Clear();
    }

    [Fact]
    public void TheAmountStepsFromOneToTenWithinCreditsAndPlaces()
    {
        var game = Play.AtMenu();
        Terminal terminal = game.Terminal;
        game.Do("key LeftAlt");
        game.Do("buy flashlight");
        game.Do("key LeftAlt");
        TerminalNode asked = terminal.currentNode;
        Assert.True(AmountStepper.AppliesTo(terminal, asked));
        // Four flashlights cost 60 and fit the credits; 0 and 11 fall outside one to ten however
        // many credits there are.
        Assert.True(AmountStepper.CanSet(terminal, asked, 4));
        Assert.False(AmountStepper.CanSet(terminal, asked, 5));   // $75 of $60
        terminal.groupCredits = 10000;
        Assert.False(AmountStepper.CanSet(terminal, asked, 0));
        Assert.False(AmountStepper.CanSet(terminal, asked, 11));
        terminal.numberOfItemsInDropship = 5;
        // With 5 already in the dropship, 7 more fill the 12 places and 8 overflow.
        Assert.True(AmountStepper.CanSet(terminal, asked, 7));
        Assert.False(AmountStepper.CanSet(terminal, asked, 8));
    }

    [Fact]
    public void TheDropshipLimitIsReadFromTheGamesOwnCode()
    {
        Play.Start();
        var found = typeof(DropshipLimit).GetField("found", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var harmony = new Harmony("tests.dropship");
        try
        {
            // Clearing the cached value makes DropshipLimit.Value read the game's code again.
            found.SetValue(null, null);
            Assert.Equal(12, DropshipLimit.Value);
            harmony.Patch(AccessTools.Method(typeof(Terminal), nameof(Terminal.LoadNewNodeIfAffordable)),
                transpiler: new HarmonyMethod(typeof(StoreTests), nameof(TwentyPlaces)));
            found.SetValue(null, null);
            Assert.Equal(20, DropshipLimit.Value);
        }
        finally
        {
            // The patch is removed and the cache cleared, so later tests read 12 again.
            harmony.UnpatchAll("tests.dropship");
            found.SetValue(null, null);
        }
    }

    // What a mod that enlarges the dropship does to the game's check.
    private static System.Collections.Generic.IEnumerable<CodeInstruction> TwentyPlaces(System.Collections.Generic.IEnumerable<CodeInstruction> code) =>
        code.Select(instruction => instruction.LoadsConstant(12) ? new CodeInstruction(System.Reflection.Emit.OpCodes.Ldc_I4_S, (sbyte)20) : instruction);

    /// <summary>
    /// Neither the class nor the name marks this as a firearm, so only its members can.
    /// </summary>
    private class Rifle : GrabbableObject
    {
        public int magazine;
        public void Reload() { }
        public float recoil;
    }

    /// <summary>
    /// A subclass of the game's flashlight class is expected to fall under LIGHTING through its
    /// class.
    /// </summary>
    private class Torch : FlashlightItem { }

    [Fact]
    public void AnItemsCategoryComesFromItsNameInTheSettingsThenItsClassThenItsWordsThenItsMembers()
    {
        Play.Start();
        string Of(string name, System.Type script)
        {
            // The item gets a prefab carrying the given script only when a script is passed.
            var item = ScriptableObject.CreateInstance<Item>();
            item.itemName = name;
            if (script != null) item.spawnPrefab = new GameObject(name, script);
            return ItemCategories.Of(item);
        }
        // The first category's item list is set and the cache cleared so the new name is read.
        Settings.CategoryItems[0].Value = "Gold shovel";
        ItemCategories.ClearCache();
        Assert.Equal("LIGHTING", Of("Gold shovel", typeof(Shovel)));
        // A name on no list falls back to the class, so a Shovel named Flashlight is MELEE.
        Assert.Equal("MELEE", Of("Flashlight", typeof(Shovel)));
        Assert.Equal("FIREARMS", Of("Grenade launcher", null));
        Assert.Equal("FIREARMS", Of("Thing", typeof(Rifle)));
        Assert.Equal("LIGHTING", Of("Stick", typeof(Torch)));
        // With no list entry, script, telling name or members, the item falls under Other.
        Assert.Equal(ItemCategories.Other, Of("Stick", null));
    }
}
