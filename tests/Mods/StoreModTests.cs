/*
 * Checks store mods on the store and MODS pages. StoreRotationConfig's rotation replaces the
 * DecorationsOnOffer count, and its discount lowers a decoration's price. Selectable Interiors
 * marks the forced interior and changes it on a click. An order typed over Operator's cassettes
 * text opens the CONFIRM page, with an amount button or a warranty note.
 */
using System.Linq;
using Xunit;

namespace ClickableTerminal.Tests;

// J11, J26 and J29: StoreRotationConfig's rotation and discounts, Selectable Interiors' choice.
public class StoreModTests
{
    [Fact]
    public void WithStoreRotationConfigItsRotationStandsAndDecorationsShowTheirDiscount()
    {
        var game = With.AtMenu("StoreRotationConfig");
        // 2 decorations are asked for, yet StoreRotationConfig's rotation sets how many are
        // offered.
        Settings.DecorationsOnOffer.Value = 2;
        game.Terminal.RotateShipDecorSelection();
        var offers = StoreRotationConfig.Networking.StoreRotationNetworker.Instance.StoreRotation;
        Assert.Equal(offers.Count, game.Terminal.ShipDecorSelection.Count);
        UnlockableItem first = StartOfRound.Instance.unlockablesList.unlockables.First(unlockable => unlockable.shopSelectionNode == game.Terminal.ShipDecorSelection[0]);
        int price = game.Terminal.ShipDecorSelection[0].itemCost;
        game.Do("click STORE");
        game.Do("click DECORATIONS");
        Play.Shows(game, first.unlockableName);
        Play.Shows(game, game.Terminal.ShipDecorSelection[2].creatureName);   // more than the 2 DecorationsOnOffer asks
        // The price less its discount share, truncated: price 30 at 15% loses (int)4.5 = 4 and
        // shows $26.
        Play.Shows(game, "$" + (price - (int)(price * (offers[0].UnlockableDiscount / 100f))));
    }

    [Fact]
    public void InteriorsMarksTheChosenOneAndAClickChoosesAnother()
    {
        var game = With.AtMenu("SelectableInteriors");
        game.Do("click MODS");
        game.Do("click INTERIORS");
        Play.Shows(game, "> No forced interior  (selected)");
        game.Do("click Mansion");
        // Clicking Mansion sets the forced interior id to 1, and the mark moves to it.
        Assert.Equal(1, SelectableInteriors.SelectableInteriors.LVidForceing);
        Play.Shows(game, "> Mansion  (selected)");
    }

    [Fact]
    public void AnOrderTypedOverTheGamesTextIsAskedOnTheConfirmPageWithItsAmountOrWarranty()
    {
        var game = With.AtMenu("Operator");
        foreach (string id in new[] { "a1", "b2", "c3" }) game.Do("save " + id);
        game.Do("cassettes");
        // buy typed after cassettes goes to the CONFIRM page.
        game.Do("buy flashlight");
        Play.Shows(game, "> CONFIRM");
        // [ + ] raises the amount; the page shows $30, and confirming puts 2 items in the
        // dropship.
        game.Do("click [ + ]");
        Play.Shows(game, "$30");
        game.Do("click [ CONFIRM ]");
        Play.Shows(game, "> RECEIPT");
        Assert.Equal(2, game.Terminal.numberOfItemsInDropship);
        // With a warranty ticket, the cruiser order says it is covered.
        game.Terminal.hasWarrantyTicket = true;
        game.Do("cassettes");
        game.Do("buy cruiser");
        Play.Shows(game, "Covered by your warranty");
    }
}
