using System;
using System.Linq;
using TMPro;

namespace ClickableTerminal
{
    // STORE SETTINGS: the store's things by section, each shown or hidden; hiding one adds it to the HiddenItems
    // setting. Hidden things stay out of the store pages; they can still be bought by typing.
    internal static class StoreSettings
    {
        // The section on screen: the sidebar's highlight, and what the list below holds.
        private static string open = null;

        internal static MenuPage Build(Terminal terminal)
        {
            // Cleared on every build, so DetailFor only finds entries of the page just built,
            // looked up by instance.
            Shown.Clear();
            var sections = StorePage.AllSections(terminal);
            if (sections.Count == 0)
                return null;   // no store: nothing here to show or hide
            // open survives rebuilds. When it is null, or names a section no longer there, the
            // first section opens.
            if (sections.All(section => section.Key != open))
                open = sections[0].Key;
            var page = new MenuPage
            {
                Title = "STORE SETTINGS",
                Subtitle = "Hidden things stay out of the store. They can still be bought by typing.",
                SelectRows = true, Scale = 0.7f, ScaleMin = 0.6f, ScaleMax = 0.75f,
                Sidebar = new System.Collections.Generic.List<MenuEntry>(),
                DetailFor = entry => Shown.TryGetValue(entry, out var row) ? Detail(terminal, row) : null
            };
            foreach (var section in sections)
            {
                var title = section.Key;
                page.Sidebar.Add(new MenuEntry { Label = title, Active = title == open, Click = () => { open = title; Navigator.Rebuild(terminal); } });
            }
            page.Columns.Add(new Column { Header = "NAME" });
            page.Columns.Add(new Column { Header = "", Chars = 7 });          // the HIDDEN word
            // First cannot fail here, because open was just made to match one of the keys.
            foreach (var row in sections.First(section => section.Key == open).Value)
            {
                var hidden = StorePage.IsHidden(row.Label);
                var entry = new MenuEntry
                {
                    Label = row.Label, Picture = row.Picture, Dim = hidden, Click = () => { },
                    Cells = new[] { hidden ? "HIDDEN" : "" }
                };
                Shown[entry] = row;
                page.Entries.Add(entry);
            }
            return page;
        }

        // A row expanded: what selecting it does to the store.
        private static Detail Detail(Terminal terminal, MenuEntry row)
        {
            var hidden = StorePage.IsHidden(row.Label);
            return new Detail
            {
                Title = row.Label, Picture = row.Picture, Text = row.Sub,
                Facts = { new Fact { Label = "In the store", Value = hidden ? "Hidden" : "Shown" } },
                Buttons =
                {
                    new ToolButton { Label = hidden ? "SHOW" : "HIDE", Primary = true, Click = () =>
                    {
                        // Writing the setting fires the config's SettingChanged, which clears the
                        // item grouping cache before the page rebuilds.
                        Settings.HiddenItems.Value = Toggled(Settings.HiddenItems.Value, row.Label);
                        Navigator.Rebuild(terminal);
                    } }
                }
            };
        }

        private static string Toggled(string list, string name)
        {
            var key = WeatherNotes.Key(name);
            var names = (list ?? "").Split(',').Select(each => each.Trim()).Where(each => each.Length > 0).ToList();
            // Names match by WeatherNotes.Key, and every match is removed, duplicates included.
            // Blank entries are dropped, so toggling "Shovel" in "Shovel,,Flashlight" gives
            // "Flashlight".
            if (names.RemoveAll(each => WeatherNotes.Key(each) == key) == 0)
                names.Add(name);           // it wasn't hidden: hide it, under its store name
            return string.Join(", ", names);
        }

        private static readonly System.Collections.Generic.Dictionary<MenuEntry, MenuEntry> Shown =
            new System.Collections.Generic.Dictionary<MenuEntry, MenuEntry>();
    }
}
