/*
 * Builds the terminal's clickable STORE page from the game's buyable items, vehicles and
 * unlockables, plus the windows for buying, the cart and saved carts. Build calls Sections, which
 * clears and refills the About map, so every row of the latest build carries its Facts. DetailFor,
 * AskToBuy and Buy later read those Facts when a row is picked. The open group, the sort state and
 * both row maps are static, so they persist between builds, and each build replaces the maps'
 * contents. Many click handlers call Navigator.Rebuild after changing the cart or buying, instead
 * of editing the rows already shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameNetcodeStuff;
using UnityEngine;

namespace ClickableTerminal
{
  internal static class StorePage
  {
    /// <summary>
    /// ITEMS is also the Group of every item section, so hiding it in the settings hides all item
    /// categories together; it doubles as the item-count header on the saved tab.
    /// </summary>
    private const string Items = "ITEMS";
    private const string Vehicles = "VEHICLES";
    private const string Upgrades = "SHIP UPGRADES";
    private const string Decorations = "DECORATIONS";
    private const string Suits = "SUITS";

    // Remembers which group the player has open across visits.
    private static string open;
    /// <summary>
    /// Not a real section: Build keeps it open only while at least one saved cart exists.
    /// </summary>
    private const string SavedTab = "SAVED CARTS";

    // A settings screen building the whole catalogue turns this on, so rows
    // hidden from the lists can still be found there.
    private static bool showHidden;

    /// <summary>
    /// Holds the sort chosen by clicking a header; Family only groups rows while its SortColumn is
    /// below zero.
    /// </summary>
    private static readonly PageState State = new PageState();
    /// <summary>
    /// Keyed by the MenuEntry objects of the latest build. Sections clears it, so an entry from an
    /// older build finds nothing and Detail returns null for it.
    /// </summary>
    private static readonly Dictionary<MenuEntry, Facts> About = new Dictionary<MenuEntry, Facts>();
    /// <summary>
    /// Lets DetailFor tell saved-cart rows from store rows; it is cleared each time the saved tab
    /// is built.
    /// </summary>
    private static readonly Dictionary<MenuEntry, SavedCarts.Saved> SavedRows = new Dictionary<MenuEntry, SavedCarts.Saved>();

    /// <summary>
    /// Returns null when every section is empty or hidden, even if carts are saved. Otherwise it
    /// returns the sidebar of groups plus the rows of the open group or of the saved tab.
    /// </summary>
    internal static MenuPage Build(Terminal terminal)
    {
      var hidden = Hidden();
      // A section is dropped when either its Title or its Group is in the hidden list, so a single
      // item category can be hidden as well as all of ITEMS.
      var sections = Sections(terminal).Where(section => section.Rows.Count > 0 && !hidden.Contains(section.Title) && !hidden.Contains(section.Group)).ToList();
      if (sections.Count == 0) return null;

      var saved = SavedCarts.All.Count > 0;
      // Keeps open while it still names a shown section, or names the saved tab with carts saved.
      // Otherwise it falls back to the first section, for example after the open group was hidden.
      if (sections.All(section => section.Title != open) && !(open == SavedTab && saved))
        open = sections.Count > 0 ? sections[0].Title : null;
      var current = sections.FirstOrDefault(section => section.Title == open);
      // Only item sections get the cart column, in-cart counts and [+] buttons.
      var hasCounts = current != null && current.Group == Items;

      // Counts discounted items across the whole item list, not only the open group. With two on
      // sale and ITEMS open, the subtitle reads "ITEMS  -  2 on sale".
      var onSale = OnSale(terminal);
      var page = new MenuPage
      {
        Title = "STORE",
        Subtitle = open == SavedTab ? "Carts you saved, to order again" :
          current != null ? current.Title + (onSale > 0 ? $"  -  {onSale} on sale" : "") : null,
        Hint = "Click: select  Right: info",
        SelectRows = true,
        Scale = 0.7f, ScaleMin = 0.6f, ScaleMax = 0.75f,
        Sidebar = new List<MenuEntry>(),
        DetailFor = entry => SavedRows.TryGetValue(entry, out var savedCart) ? SavedDetail(terminal, savedCart) : Detail(terminal, entry),
        Extra = hasCounts || Cart.Count > 0 ? () => CartPanel(terminal) : null,
        SortBy = column => { State.SortBy(column); Navigator.Rebuild(terminal); }
      };

      foreach (var section in sections)
      {
        var title = section.Title;
        page.Sidebar.Add(new MenuEntry
        {
          Label = title,
          Active = title == open,
          Click = () => { open = title; Navigator.Rebuild(terminal); }
        });
      }

      // SETTINGS opens on its own page rather than stacked onto each section.
      page.Corners.Add(new ToolButton { Label = "SETTINGS", Click = () => Navigator.Open(() => StoreSettings.Build(terminal)) });

      // Carts the player saved by name, in one tab of their own.
      if (saved)
        page.Sidebar.Add(new MenuEntry { Label = SavedTab, Active = open == SavedTab, Click = () => { open = SavedTab; Navigator.Rebuild(terminal); } });

      // The saved tab replaces the store rows entirely. The cart panel is always offered there,
      // since LOAD and ADD fill the cart.
      if (open == SavedTab)
      {
        Cart.Tidy(terminal);
        page.Extra = () => CartPanel(terminal);
        AddSavedRows(terminal, page);
        return page;
      }

      // Each header index must match a slot in every row's Keys. NAME sorts by Keys[0]. The cart
      // column sorts by Keys[1]. PRICE sorts by Keys[2], or by Keys[1] when there is no cart
      // column.
      page.Columns.Add(new Column { Header = State.HeaderFor("NAME", 0) });
      if (hasCounts)
        // The cart button, kept in a column of its own beside the name.
      page.Columns.Add(new Column { Header = "", Chars = 3 });
      page.Columns.Add(new Column { Header = State.HeaderFor("PRICE", hasCounts ? 2 : 1), Chars = 5, AlignRight = true });
      Cart.Tidy(terminal);
      if (current == null) { page.Entries.Add(new MenuEntry { Label = "Nothing on offer here.", Dim = true }); return page; }

      // Rows from Row arrive with Cells {owned, price} and Keys {name, owned, price}, and are
      // reshaped here to the columns above. In both layouts the owned count leaves the cells and
      // remains only in Facts.
      foreach (var row in current.Rows)
      {
        var inCart = hasCounts ? Cart.Of(row.Id) : 0;
        if (hasCounts)
        {
          var item = row.Id;
          // Cells[1] is the price string. The middle key becomes the in-cart count, so the cart
          // column sorts by how many of each item are in the cart.
          row.Cells = new[] { Cart.CanAdd(terminal, item) ? "[+]" : "", row.Cells[1] };
          row.Keys = new System.IComparable[] { row.Keys[0], inCart, row.Keys[2] };
          // The button carries the click; the row beside it must not.
          row.CellClicks = new System.Action[] { () => { Cart.Add(terminal, item); Navigator.Rebuild(terminal); }, null };
        }
        else
        {
          // Without a cart column, a row keeps only its price cell and its name and price keys.
          row.Cells = new[] { row.Cells[1] };
          row.Keys = new System.IComparable[] { row.Keys[0], row.Keys[2] };
        }
        // For example, with 3 in the cart and an existing sub line, Sub reads "IN CART: 3"
        // followed by two spaces and the old text.
        if (inCart > 0) row.Sub = $"IN CART: {inCart}" + (row.Sub != null ? "  " + row.Sub : "");
      }
      // Family grouping rides on the default order only.
      page.Entries.AddRange(Family(State.Sorted(current.Rows)));
      return page;
    }

    // -- Row detail ------------------------------------------------------

    private static Detail Detail(Terminal terminal, MenuEntry entry)
    {
      // Header rows made by Family, the "Nothing on offer" row and rows from an older build have
      // no Facts, so no detail is shown for them.
      if (!About.TryGetValue(entry, out var facts)) return null;

      var detail = new Detail { Picture = facts.Picture, Title = facts.Name, Text = facts.Text };

      // Only items go through the cart; vehicles and unlockables get a single BUY.
      if (facts.IsItem)
      {
        // ADD and REMOVE for the cart on one row, BUY NOW underneath.
        var item = facts.Item;
        // Reads "ADD (2)" when two are already in the cart, and is switched off whenever
        // Cart.CanAdd refuses the item.
        detail.Buttons.Add(new ToolButton
        {
          Label = Cart.Of(item) > 0 ? $"ADD ({Cart.Of(item)})" : "ADD",
          Row = 1, Off = !Cart.CanAdd(terminal, item),
          Click = () => { Cart.Add(terminal, item); Navigator.Rebuild(terminal); }
        });
        detail.Buttons.Add(new ToolButton
        {
          Label = "REMOVE",
          Row = 1, Off = Cart.Of(item) == 0,
          Click = () => { Cart.Remove(item); Navigator.Rebuild(terminal); }
        });
        detail.Buttons.Add(new ToolButton
        {
          Label = "BUY NOW",
          Row = 2, Click = () => AskToBuy(terminal, facts)
        });
      }
      else
      {
        detail.Buttons.Add(new ToolButton { Label = "BUY", Row = 2, Click = () => AskToBuy(terminal, facts) });
      }

      // The game's own Info record for this row, shown in a window of its own.
      if (facts.Info != null)
        detail.Buttons.Add(new ToolButton { Label = "INFO", Row = 3, Click = () => Window.ShowPage(terminal, facts.Name.ToUpperInvariant(), facts.Info) });

      // Price is the displayed string, so it includes a discount prefix such as "-20% $80".
      detail.Facts.Add(new Fact { Label = "Type", Value = facts.Kind });
      if (facts.Weight != null) detail.Facts.Add(new Fact { Label = "Weight", Value = facts.Weight });
      detail.Facts.Add(new Fact { Label = "Price", Value = facts.Price });
      if (facts.IsItem) detail.Facts.Add(new Fact { Label = "Utility slot", Value = facts.Utility ? "Yes" : "No" });
      // For vehicles, Owned counts every undestroyed vehicle, not only this type. Unlockables are
      // built with 0, so they never show this line.
      if (facts.Owned > 0) detail.Facts.Add(new Fact { Label = "On the ship", Value = facts.Owned.ToString() });

      return detail;
    }

    /// <summary>
    /// Finds the unlockable whose normalized name equals the normalized name given. When its
    /// catalog entry has a Confirm node, the window gets a BUY button as well as OK.
    /// </summary>
    internal static void OfferUpgrade(Terminal terminal, string name, string text)
    {
      var window = new Window { Title = "NO " + name.ToUpperInvariant(), Text = text };

      var catalog = Catalog.Read(terminal);
      var unlockables = StartOfRound.Instance != null && StartOfRound.Instance.unlockablesList != null ? StartOfRound.Instance.unlockablesList.unlockables : null;
      var key = Commands.Normalize(name);
      // The bounds check covers catalog keys past the end of the game's list. With no match, the
      // default pair has a null Value, so only OK is added.
      var match = unlockables != null ? catalog.Unlockables
          .FirstOrDefault(pair => pair.Key < unlockables.Count && unlockables[pair.Key] != null && Commands.Normalize(unlockables[pair.Key].unlockableName) == key)
        : new KeyValuePair<int, Target>();

      if (match.Value != null && match.Value.Confirm != null)
      {
        var target = match.Value;
        // The button is disabled rather than left out when credits fall short of the price.
        window.Buttons.Add(new ToolButton
        {
          Label = $"BUY ${target.Price}",
          Off = target.Price > terminal.groupCredits,
          Click = () =>
          {
            Window.Show(new Window { Title = name.ToUpperInvariant(), Text = Commands.Act(terminal, target.Confirm, 1) });
            Navigator.Rebuild(terminal);
          }
        });
      }
      window.Buttons.Add(new ToolButton { Label = "OK", Click = Window.Close });
      Window.Show(window);
    }

    private static void AskToBuy(Terminal terminal, Facts facts)
    {
      // "Credits after" subtracts the parsed price, so 500 credits and "-20% $80" show $420.
      Window.Show(new Window
      {
        Title = "BUY " + facts.Name.ToUpperInvariant() + "?",
        Text = $"{facts.Name}<pos=65%>{facts.Price}\nCredits after<pos=65%>${terminal.groupCredits - PriceOf(facts)}",
        Buttons =
        {
          new ToolButton { Label = "BUY", Click = () => Buy(terminal, facts) },
          new ToolButton { Label = "CANCEL", Click = Window.Close }
        }
      });
    }

    /// <summary>
    /// Reads the number after the last '$': "$120" gives 120 and "-20% $80" gives 80. A string that
    /// does not parse gives 0.
    /// </summary>
    private static int PriceOf(Facts facts)
    {
      return int.TryParse(facts.Price.Substring(facts.Price.LastIndexOf('$') + 1), out var value) ? value : 0;
    }

    private static void Buy(Terminal terminal, Facts facts)
    {
      // Without a Confirm node, the row's Command is submitted instead, and none of the rebuilds
      // or the result window follow.
      if (facts.Target.Confirm == null) { Commands.Submit(terminal, facts.Target.Command); return; }

      // The page is rebuilt at once and again shortly after, since the credits
      // may not have landed by the time of the first rebuild.
      var result = Commands.Act(terminal, facts.Target.Confirm, 1);
      Navigator.Rebuild(terminal);
      terminal.StartCoroutine(RebuildLater(terminal));
      Window.Show(new Window { Title = "ORDER: " + facts.Name.ToUpperInvariant(), Text = result });
    }

    /// <summary>
    /// Waits 0.3 s and rebuilds, then waits 1 s more and rebuilds again. The waits use real time,
    /// so the game's time scale does not stretch them. Each rebuild is skipped once the current
    /// page is no longer STORE.
    /// </summary>
    private static IEnumerator RebuildLater(Terminal terminal)
    {
      foreach (var wait in new[] { 0.3f, 1f })
      {
        yield return new WaitForSecondsRealtime(wait);
        if (Navigator.Current != null && Navigator.Current.Page != null && Navigator.Current.Page.Title == "STORE") Navigator.Rebuild(terminal);
      }
    }

    // -- Cart ------------------------------------------------------------

    private static void CartWindow(Terminal terminal)
    {
      // Cart keys are indexes into this array: AddItems stores the index in row.Id, and Cart.Add
      // receives that index.
      var catalog = terminal.buyableItemsList;
      var total = Cart.Total(terminal);

      var summary = new StringBuilder();
      // Adds the cart to what is already on the dropship, so 3 in the cart and 2 aboard read "5 /
      // " followed by the limit.
      summary.Append("Items").Append("<pos=75%>").Append(Cart.Count + terminal.numberOfItemsInDropship).Append(" / ").Append(DropshipLimit.Value);
      summary.Append("\nTotal").Append("<pos=75%>$").Append(total);
      if (Cart.Count == 0) summary.Append("\n\nThe cart is empty.");

      var window = new Window { Title = "CART", Text = summary.ToString(), GroupsInLine = true };
      // Every change rebuilds the store and reopens this window, so counts, totals and disabled
      // states are read afresh.
      System.Action again = () => { Navigator.Rebuild(terminal); CartWindow(terminal); };
      foreach (var pair in Cart.Lines)
      {
        var item = pair.Key;
        // Shows the line price as unit price times quantity, so 3 at $15 show $45.
        var group = window.Group(catalog[item].itemName + "<pos=60%>$" + (Cart.PriceOf(terminal, item) * pair.Value));
        group.Add(new ToolButton { Label = "<", Narrow = true, Click = () => { Cart.Remove(item); again(); } });
        group.Add(new ToolButton { Label = pair.Value.ToString(), Bare = true });
        group.Add(new ToolButton { Label = ">", Narrow = true, Off = !Cart.CanAdd(terminal, item), Click = () => { Cart.Add(terminal, item); again(); } });
      }

      if (Cart.Count > 0)
      {
        // ORDER closes this window before handing off, and is disabled while the total exceeds the
        // group's credits.
        window.Buttons.Add(new ToolButton { Label = "ORDER", Off = total > terminal.groupCredits, Click = () => { Window.Close(); CartPage.Order(terminal); } });
        window.Buttons.Add(new ToolButton { Label = "EMPTY", Click = () => { Cart.Clear(); again(); } });
        window.RightButtons.Add(new ToolButton { Label = "SAVE CART", Click = () => SaveWindow(terminal) });
      }

      Window.Show(window);
    }

    // The name is typed on the terminal itself, as at the console, so the
    // typed line is cleared before the first character lands.
    private static void SaveWindow(Terminal terminal)
    {
      Commands.Type(terminal, "");
      var window = new Window
      {
        Title = "SAVE CART",
        Text = "Type a name for this cart, then Enter. It shows under SAVED CARTS in the store.",
        Longest = 24
      };
      // A name that is blank after trimming is ignored and the window stays open. Otherwise the
      // typed line is cleared, the cart is saved, and the page is rebuilt so SAVED CARTS appears.
      window.Send = name =>
      {
        name = (name ?? "").Trim();
        if (name.Length == 0) return;
        Commands.Type(terminal, "");
        SavedCarts.Save(terminal, name);
        Navigator.Rebuild(terminal);
        Window.Show(new Window { Title = "SAVE CART", Text = "Saved as \"" + name + "\"." });
      };
      // SAVE reads whatever is typed on the terminal and goes through the same Send path.
      window.Buttons.Add(new ToolButton { Label = "SAVE", Click = () => window.Send(Commands.Typed(terminal)) });
      window.Buttons.Add(new ToolButton { Label = "CANCEL", Click = Window.Close });
      Window.Show(window);
    }

    // Built fresh on every visit, so the prices are read now rather than when
    // the cart was saved.
    private static void AddSavedRows(Terminal terminal, MenuPage page)
    {
      // Cleared before refilling so only this build's rows map to carts.
      SavedRows.Clear();
      page.Columns.Add(new Column { Header = "NAME" });
      page.Columns.Add(new Column { Header = Items, Chars = 5, AlignRight = true });
      page.Columns.Add(new Column { Header = "PRICE", Chars = 6, AlignRight = true });

      foreach (var saved in SavedCarts.All)
      {
        var owned = saved.Count.ToString();
        var price = "$" + SavedCarts.Total(terminal, saved);
        // Cells hold the cart's item count and its total at today's prices, matching the ITEMS and
        // PRICE columns.
        var row = new MenuEntry { Label = saved.Name, Cells = new[] { owned, price }, Click = () => { } };
        SavedRows[row] = saved;
        page.Entries.Add(row);
      }
    }

    // LOAD swaps the cart for this one; ADD puts it on top. Either way whatever
    // did not go in is counted up and reported.
    private static Detail SavedDetail(Terminal terminal, SavedCarts.Saved saved)
    {
      // Lists each saved line as its count, an "x", then its key.
      return new Detail
      {
        Title = saved.Name,
        Text = string.Join("\n", saved.Lines.Select(line => $"{line.Value}x {line.Key}")),
        Facts =
        {
          new Fact { Label = "Items", Value = saved.Count.ToString() },
          new Fact { Label = "Price today", Value = "$" + SavedCarts.Total(terminal, saved) }
        },
        Buttons =
        {
          new ToolButton { Label = "LOAD", Click = () => { Cart.Clear(); Loaded(terminal, saved); } },
          new ToolButton { Label = "ADD", Click = () => Loaded(terminal, saved) },
          // Confirmed: one stray click should not lose a saved cart.
          new ToolButton { Label = "DELETE", Click = () => Window.Show(new Window
          {
            Title = "DELETE CART",
            Text = "Delete the saved cart \"" + saved.Name + "\"?",
            Buttons =
            {
              new ToolButton { Label = "DELETE", Click = () => { SavedCarts.Delete(saved); Window.Close(); Navigator.Rebuild(terminal); } },
              new ToolButton { Label = "CANCEL", Click = Window.Close }
            }
          }) }
        }
      };
    }

    private static void Loaded(Terminal terminal, SavedCarts.Saved saved)
    {
      // Load returns how many items failed to go in. Any failures are explained in a window;
      // otherwise the full cart window opens.
      var missed = SavedCarts.Load(terminal, saved);
      Navigator.Rebuild(terminal);
      if (missed > 0)
        Window.Show(new Window { Title = "CART", Text = $"{missed} of the items did not go in: the store does not sell them now, the dropship is full, or the credits do not reach." });
      else
        CartWindow(terminal);
    }

    private static Detail CartPanel(Terminal terminal)
    {
      var detail = new Detail { Title = "CART" };
      // An empty cart shows only a hint, with no facts or buttons.
      if (Cart.Count == 0)
      {
        detail.Text = "Empty. ADD puts the picked item here.";
        return detail;
      }
      var total = Cart.Total(terminal);
      detail.Facts.Add(new Fact { Label = "Items", Value = $"{Cart.Count + terminal.numberOfItemsInDropship} / {DropshipLimit.Value}" });
      detail.Facts.Add(new Fact { Label = "Total", Value = "$" + total });
      // ORDER is disabled while the total exceeds the group's credits, the same rule as in the
      // cart window.
      detail.Buttons.Add(new ToolButton { Label = "ORDER", Primary = true, Off = total > terminal.groupCredits, Click = () => CartPage.Order(terminal) });
      detail.Buttons.Add(new ToolButton { Label = "VIEW ALL", Click = () => CartWindow(terminal) });
      detail.Buttons.Add(new ToolButton { Label = "EMPTY", Click = () => { Cart.Clear(); Navigator.Rebuild(terminal); } });
      return detail;
    }

    // Shown in the store's own title, so a sale is in reach without having to
    // open every group.
    private static int OnSale(Terminal terminal)
    {
      // Only the item list is counted, so vehicle sales and discounted decorations are left out. A
      // percentage under 100 means the price is below full.
      var items = terminal.buyableItemsList;
      var count = 0;
      for (var index = 0; items != null && index < items.Length; index++)
        if (items[index] != null && Sale(terminal, index) < 100) count++;
      return count;
    }

    // Headers only while the page reads in its default order; once a column is
    // sorted the rows are left as sorted. A header is made from the part of a
    // label before " - ", where more than one row shares it, and that part is
    // cut from the rows beneath it.
    private static List<MenuEntry> Family(List<MenuEntry> rows)
    {
      // Any SortColumn of zero or more means the player picked a sort, so the rows are returned
      // untouched.
      if (State.SortColumn >= 0) return rows;

      // Only heads shared by two or more rows count. From "Lamp - Big", "Lamp - Small", "Rope" and
      // "Bag - Red", only "Lamp" qualifies.
      var heads = rows.Select(Head).Where(head => head != null).GroupBy(head => head).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
      if (heads.Count == 0) return rows;

      var ordered = new List<MenuEntry>();
      var headed = new HashSet<string>();
      var used = new HashSet<MenuEntry>();
      // In that example the output is a "Lamp" header where the first Lamp row stood, then "Big",
      // "Small", "Rope" and "Bag - Red". Later family members are pulled up, and the used set
      // skips them when the loop reaches them.
      foreach (var row in rows)
      {
        if (used.Contains(row)) continue;
        var head = Head(row);
        if (head == null || !heads.Contains(head)) { ordered.Add(row); continue; }
        if (!headed.Add(head)) continue;
        ordered.Add(new MenuEntry { Label = head, IsHeader = true });
        foreach (var entry in rows.Where(other => Head(other) == head).ToList())
        {
          used.Add(entry);
          // Cuts the head and the three characters of " - ". Labels are changed in place, which
          // works because Sections builds new rows on every build.
          entry.Label = entry.Label.Substring(head.Length + 3);
          ordered.Add(entry);
        }
      }
      return ordered;
    }

    internal static string Head(MenuEntry row)
    {
      // Requiring split above zero means a label that starts with " - " has no head.
      var split = row.Label.IndexOf(" - ", System.StringComparison.Ordinal);
      return split > 0 ? row.Label.Substring(0, split) : null;
    }

    // -- The sections -----------------------------------------------------

    // The store in the order ITEMS, VEHICLES, SHIP UPGRADES, DECORATIONS, SUITS.
    // The optional group names further split ITEMS.
    private class Section
    {
      /// <summary>
      /// Group is checked against the hidden list and the ITEMS cart rule. Title is the sidebar
      /// label and the value stored in open. They differ only for item categories.
      /// </summary>
      internal string Group;
      internal string Title;
      internal List<MenuEntry> Rows;
    }

    // What the info window needs, kept with the row it belongs to.
    private class Facts
    {
      internal Sprite Picture;
      internal string Name;
      internal string Text;
      internal string Kind;
      internal string Weight;
      internal string Price;
      /// <summary>
      /// For items, the count standing in the ship room; for vehicles, every undestroyed vehicle.
      /// </summary>
      internal int Owned;
      internal Target Target;
      internal bool IsItem;
      /// <summary>
      /// Index into terminal.buyableItemsList; meaningful only while IsItem is true.
      /// </summary>
      internal int Item;
      internal TerminalNode Info;
      internal bool Utility;
    }

    // Used by the settings screen to rebuild this catalogue with the hidden
    // items showing, so a hidden item can be found again by name.
    internal static List<KeyValuePair<string, List<MenuEntry>>> AllSections(Terminal terminal)
    {
      // While set, Row skips the IsHidden check. The finally block resets it even if Sections
      // throws, so later Build calls do not show hidden rows. Hidden categories are still filtered
      // out here.
      showHidden = true;
      try
      {
        var hidden = Hidden();
        return Sections(terminal)
          .Where(section => section.Rows.Count > 0 && !hidden.Contains(section.Title) && !hidden.Contains(section.Group))
          .Select(section => new KeyValuePair<string, List<MenuEntry>>(section.Title, section.Rows))
          .ToList();
      }
      finally { showHidden = false; }
    }

    private static HashSet<string> Hidden()
    {
      // A setting of "suits, Vehicles ," yields {"SUITS", "VEHICLES"}; empty pieces are dropped.
      return new HashSet<string>(Settings.HiddenStoreCategories.Value.Split(',').Select(name => name.Trim().ToUpperInvariant()).Where(name => name.Length > 0));
    }

    private static List<Section> Sections(Terminal terminal)
    {
      var catalog = Catalog.Read(terminal);
      var sections = new List<Section>();
      // Cleared here because each Row call refills it for the rows being built now.
      About.Clear();

      // The call order sets the sidebar order: items first, then vehicles, then unlockables.
      AddItems(sections, terminal, catalog);
      AddVehicles(sections, terminal, catalog);
      AddUnlockables(sections, terminal, catalog);
      return sections;
    }

    private static void AddItems(List<Section> sections, Terminal terminal, Catalog catalog)
    {
      var items = terminal.buyableItemsList;
      if (items == null) return;

      // Counted once per build and shared by every item row.
      var onShip = CountOnShip();
      var byGroup = new Dictionary<string, List<MenuEntry>>();
      for (var index = 0; index < items.Length; index++)
      {
        var item = items[index];
        // Items with no catalog target are left out of the store.
        if (item == null || !catalog.Items.TryGetValue(index, out var target)) continue;

        onShip.TryGetValue(item, out var owned);
        var group = Settings.CategorizeItems.Value ? ItemCategories.Of(item) : Items;
        // Row returns null for a name hidden in the settings.
        var row = Row(terminal, catalog, target, item.itemName, item.creditsWorth, Sale(terminal, index), owned, group, item.itemIcon);
        if (row == null) continue;

        row.Id = index;
        // Row has just added Facts for this entry, so indexing About cannot miss.
        About[row].Weight = Weight(item);
        About[row].IsItem = true;
        About[row].Item = index;
        // The utility slot shows Yes only for an item that is not scrap, not two-handed and does
        // not disallow the slot.
        if (!item.isScrap && !item.twoHanded && !item.disallowUtilitySlot) About[row].Utility = true;
        if (!byGroup.TryGetValue(group, out var rows)) byGroup[group] = rows = new List<MenuEntry>();
        rows.Add(row);
      }

      // Category sections come in ItemCategories.Order, then the plain ITEMS group used when
      // categorising is off. Every one of them gets ITEMS as its Group.
      foreach (var group in ItemCategories.Order().Concat(new[] { Items }))
        if (byGroup.TryGetValue(group, out var rows)) sections.Add(new Section { Group = Items, Title = group, Rows = rows });
    }

    // The game keeps weight as a factor above one; shown here in pounds.
    private static string Weight(Item item)
    {
      // A weight factor of 1.2 gives 0.2 × 105 = 21 lb. The excess is clamped to 0–100, so a
      // factor of 1 or less reads 0 lb.
      return Mathf.RoundToInt(Mathf.Clamp(item.weight - 1f, 0f, 100f) * 105f) + " lb";
    }

    private static void AddVehicles(List<Section> sections, Terminal terminal, Catalog catalog)
    {
      var vehicles = terminal.buyableVehicles;
      if (vehicles == null) return;

      // Vehicle sales are read at itemCount + index, after the item entries in the same sales
      // array.
      var itemCount = terminal.buyableItemsList != null ? terminal.buyableItemsList.Length : 0;
      var rows = new List<MenuEntry>();
      // This single count is passed to every vehicle row.
      var owned = Object.FindObjectsOfType<VehicleController>().Count(vehicle => vehicle != null && !vehicle.carDestroyed);
      for (var index = 0; index < vehicles.Length; index++)
      {
        if (vehicles[index] == null || !catalog.Vehicles.TryGetValue(index, out var target)) continue;
        var row = Row(terminal, catalog, target, vehicles[index].vehicleDisplayName, vehicles[index].creditsWorth, Sale(terminal, itemCount + index), owned, "Vehicle", null);
        if (row != null) rows.Add(row);
      }
      if (rows.Count > 0) sections.Add(new Section { Group = Vehicles, Title = Vehicles, Rows = rows });
    }

    private static void AddUnlockables(List<Section> sections, Terminal terminal, Catalog catalog)
    {
      var unlockables = StartOfRound.Instance != null && StartOfRound.Instance.unlockablesList != null ? StartOfRound.Instance.unlockablesList.unlockables : null;
      if (unlockables == null) return;

      var upgrades = new List<MenuEntry>();
      var decorations = new List<MenuEntry>();
      var suits = new List<MenuEntry>();
      foreach (var pair in catalog.Unlockables)
      {
        var unlockable = pair.Key < unlockables.Count ? unlockables[pair.Key] : null;
        // Unlockables already bought or unlocked from the start are skipped.
        if (unlockable == null || unlockable.hasBeenUnlockedByPlayer || unlockable.alreadyUnlocked) continue;

        var node = unlockable.shopSelectionNode;
        var inRotation = node != null && terminal.ShipDecorSelection != null && terminal.ShipDecorSelection.Contains(node);
        // A row is listed only when it is always in stock or currently in the decoration rotation.
        if (!unlockable.alwaysInStock && !inRotation) continue;

        // A discounted decoration in the rotation is listed at its reduced price.
        var full = node != null ? node.itemCost : pair.Value.Price;
        var sale = inRotation ? StoreRotationCompat.Discount(terminal, node) : 0;
        if (sale > 0) full = StoreRotationCompat.PriceAfter(full, sale);

        // Type 0 is listed as a suit. Other types are ship upgrades if always in stock, otherwise
        // decorations.
        var suit = unlockable.unlockableType == 0;
        var kind = suit ? "Suit" : unlockable.alwaysInStock ? "Ship upgrade" : "Decoration";
        MenuEntry row;
        // Passing 100 makes Row format the price as plain "$" plus full; the discount text is
        // written afterwards. A row that throws is logged once and skipped, and the rest still
        // load.
        try { row = Row(terminal, catalog, pair.Value, unlockable.unlockableName, full, 100, 0, kind, null); }
        catch (System.Exception error)
        {
          Plugin.WarnOnce($"The store left out \"{unlockable.unlockableName}\", it could not be read: {error}");
          continue;
        }
        if (row == null) continue;
        if (sale > 0)
        {
          // Shows the discount with the already reduced price. Facts gets the same string, so
          // PriceOf reads the reduced price. Keys[2] was built from the reduced price, so sorting
          // by price agrees.
          row.Cells[1] = $"-{sale}% ${full}";
          About[row].Price = row.Cells[1];
          row.Id = sale;
        }
        (suit ? suits : unlockable.alwaysInStock ? upgrades : decorations).Add(row);
      }

      foreach (var section in new[]
      {
        new Section { Group = Upgrades, Title = Upgrades, Rows = upgrades },
        new Section { Group = Decorations, Title = Decorations, Rows = decorations },
        new Section { Group = Suits, Title = Suits, Rows = suits }
      })
        if (section.Rows.Count > 0) sections.Add(section);
    }

    // A named item can be hidden from the store through the settings.
    internal static bool IsHidden(string name)
    {
      // The parsed set is cached against the raw setting string and rebuilt only when that string
      // changes. Both the setting's names and the queried name pass through WeatherNotes.Key.
      var tagged = Settings.HiddenItems.Value ?? "";
      if (hiddenItems == null || hiddenFrom != tagged)
      {
        hiddenFrom = tagged;
        hiddenItems = new HashSet<string>(tagged.Split(',').Select(WeatherNotes.Key).Where(key => key.Length > 0));
      }
      return hiddenItems.Count > 0 && hiddenItems.Contains(WeatherNotes.Key(name));
    }

    private static HashSet<string> hiddenItems;
    private static string hiddenFrom;

    private static MenuEntry Row(Terminal terminal, Catalog catalog, Target target, string name, int fullPrice, int sale, int owned, string kind, Sprite picture)
    {
      // `showHidden` lets the settings screen see the rows hidden through the
      // settings, so they stay reachable there.
      if (!showHidden && IsHidden(name)) return null;

      // Sale is the percentage paid, not the percentage off. fullPrice 25 at sale 80 gives 20 and
      // "-20% $20"; at sale 100 it gives "$25". The cast truncates, so 15 at 75 gives 11.
      var final = (int)(fullPrice * (sale / 100f));
      var price = sale < 100 ? $"-{100 - sale}% ${final}" : "$" + final;
      var entry = new MenuEntry
      {
        Label = name,
        Sub = catalog.About(target, 1, 70),
        Picture = picture,
        Command = target.Command,
        AltClick = Info(terminal, name, catalog.InfoNode(target)),
        Dim = final > terminal.groupCredits,
        Cells = new[] { owned > 0 ? owned.ToString() : "", price },
        Keys = new System.IComparable[] { name, owned, final }
      };

      About[entry] = new Facts
      {
        Picture = picture,
        Name = name,
        Text = catalog.About(target, 2, 160),
        Kind = kind,
        Price = price,
        Owned = owned,
        Target = target,
        Info = catalog.InfoNode(target)
      };
      return entry;
    }

    // The game's own Info record for this row, when there is one: the same
    // text the console prints, in a window of its own.
    private static System.Action Info(Terminal terminal, string name, TerminalNode node)
    {
      // Without a node the row gets no AltClick.
      return node == null ? (System.Action)null : () =>
        Window.ShowPage(terminal, name.ToUpperInvariant(), node);
    }

    /// <summary>
    /// 100 means full price. A missing array or an index out of range counts as no sale.
    /// </summary>
    private static int Sale(Terminal terminal, int index)
    {
      var sales = terminal.itemSalesPercentages;
      return sales != null && index >= 0 && index < sales.Length ? sales[index] : 100;
    }

    // Counted by item type, for everything standing in the ship room.
    private static Dictionary<Item, int> CountOnShip()
    {
      var counts = new Dictionary<Item, int>();
      foreach (var grabbable in Object.FindObjectsOfType<GrabbableObject>())
      {
        if (grabbable == null || grabbable.itemProperties == null) continue;
        // Only objects in the ship room count. Keys are item types, so every copy of one type adds
        // to the same count.
        if (!grabbable.isInShipRoom) continue;
        counts.TryGetValue(grabbable.itemProperties, out var count);
        counts[grabbable.itemProperties] = count + 1;
      }
      return counts;
    }
  }
}
