using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ClickableTerminal;

// Carts the player saved under a name, kept between sessions in a file in the config folder.
internal static class SavedCarts
{
    /// <summary>
    /// A cart saved under a name: pairs of item name and quantity, in the order they were in the
    /// cart.
    /// </summary>
    internal class Saved
    {
        internal string Name;
        internal readonly List<KeyValuePair<string, int>> Lines = new();

        /// <summary>
        /// The number of goods across all lines, e.g. 2 shovels and 3 flashlights give 5.
        /// </summary>
        internal int Count => Lines.Sum(line => line.Value);
    }

    // Items are saved by name rather than by index: the store's item list can change between updates,
    // and an index written down today could mean something else later.
    private static string FilePath =>
        Path.Combine(BepInEx.Paths.ConfigPath, "dev.seldatec.ClickableTerminal.carts.txt");

    private static List<Saved> all;

    /// <summary>
    /// The file is read only on first use; after that, changes go to this list and the whole file
    /// is rewritten.
    /// </summary>
    internal static List<Saved> All => all ??= Read();

    internal static void Save(Terminal terminal, string name)
    {
        Item[] shop = terminal.buyableItemsList;
        Saved saved = new() { Name = name.Trim() };
        foreach (KeyValuePair<int, int> line in Cart.Lines)
        {
            // Cart lines whose index no longer points at a store item are dropped rather than
            // saved.
            if (shop != null && line.Key < shop.Length && shop[line.Key] != null)
            {
                saved.Lines.Add(new KeyValuePair<string, int>(shop[line.Key].itemName, line.Value));
            }
        }

        // Saving under a name that is already taken replaces the earlier cart.
        All.RemoveAll(each => string.Equals(each.Name, saved.Name, StringComparison.OrdinalIgnoreCase));
        All.Add(saved);
        Write();
    }

    internal static void Delete(Saved saved)
    {
        All.Remove(saved);
        Write();
    }

    // Adds the saved goods to whatever is already in the cart, and returns how many could not be added.
    internal static int Load(Terminal terminal, Saved saved)
    {
        Item[] shop = terminal.buyableItemsList;
        int missing = 0;
        foreach (KeyValuePair<string, int> line in saved.Lines)
        {
            // The match is on the exact, case-sensitive name, and the first match wins.
            int index = shop == null ? -1 : System.Array.FindIndex(shop,
                item => item != null && item.itemName == line.Key);
            // Goods are added one at a time, so each unit that fails counts. Three of an item the
            // store no longer sells add 3 to the result.
            for (int i = 0; i < line.Value; i++)
            {
                if (index < 0 || !Cart.Add(terminal, index))
                {
                    missing++;
                }
            }
        }
        return missing;
    }

    internal static int Total(Terminal terminal, Saved saved)
    {
        Item[] shop = terminal.buyableItemsList;
        int total = 0;
        foreach (KeyValuePair<string, int> line in saved.Lines)
        {
            int index = shop == null ? -1 : System.Array.FindIndex(shop,
                item => item != null && item.itemName == line.Key);
            // Goods the store no longer sells add nothing, so the total can be lower than the cart
            // once cost.
            if (index >= 0) total += Cart.PriceOf(terminal, index) * line.Value;
        }
        return total;
    }

    // One cart per line: its name, a "|", then item names with quantities after the "=", separated by
    // ";". Lines that do not parse are skipped rather than aborting the file.
    private static List<Saved> Read()
    {
        // Assigned before reading, so if reading fails partway, the carts parsed so far are kept.
        all = new List<Saved>();
        try
        {
            if (!File.Exists(FilePath)) return all;
            foreach (string row in File.ReadAllLines(FilePath))
            {
                string[] halves = row.Split('|');
                // A row that splits into more than two pieces is skipped. Write replaces "|" in
                // names with a space for this reason.
                if (halves.Length != 2 || halves[0].Trim().Length == 0) continue;

                Saved saved = new() { Name = halves[0].Trim() };
                foreach (string part in halves[1].Split(';'))
                {
                    // The last "=" is used so a name containing "=" still parses. "Shovel=2" gives
                    // "Shovel" and 2. An empty name, a count that is not a number, or a count
                    // below 1 drops that part.
                    int cut = part.LastIndexOf('=');
                    if (cut <= 0 || !int.TryParse(part.Substring(cut + 1), out int count) || count < 1) continue;
                    saved.Lines.Add(new KeyValuePair<string, int>(part.Substring(0, cut), count));
                }
                // A cart is kept even if none of its parts parsed, and then it holds no lines.
                all.Add(saved);
            }
        }
        catch (Exception error)
        {
            Plugin.WarnOnce($"Saved carts could not be read: {error.Message}");
        }
        return all;
    }

    private static void Write()
    {
        try
        {
            File.WriteAllLines(FilePath, All.Select(saved =>
                saved.Name.Replace("|", " ")
                + "|"
                + string.Join(";", saved.Lines.Select(line => line.Key + "=" + line.Value))));
        }
        catch (Exception error)
        {
            // The change stays in the list for this session even when the file could not be
            // written.
            Plugin.WarnOnce($"Saved carts could not be written: {error.Message}");
        }
    }
}
