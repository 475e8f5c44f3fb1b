using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

// The object list: columns and a header row, highlighting, sorting and the scrollbar.
internal class ListPart
{
    /// <summary>
    /// columns past this many beyond the label column are never drawn
    /// </summary>
    private const int MaxCells = 5; // a row holds at most this many cell slots besides the label column
    private const int MaxIcons = 2; // two links per row

    private readonly MenuView view;
    private readonly Kit kit;
    private readonly RectTransform root;

    // one displayed row: its box, and the slots that are filled again as rows scroll
    private class Row
    {
        internal RectTransform Rect;
        internal Image Back;
        internal TextMeshProUGUI Label;
        internal TextMeshProUGUI Sub;
        internal TextMeshProUGUI Description;
        internal RawImage Marker;
        internal RectTransform PictureFrame;
        internal Image Picture;
        internal readonly TextMeshProUGUI[] Cells = new TextMeshProUGUI[MaxCells];
        internal readonly HotSpot[] CellSpots = new HotSpot[MaxCells];
        internal readonly RawImage[] Icons = new RawImage[MaxIcons];
        internal readonly HotSpot Spot = new();
        /// <summary>
        /// -1 never equals a layout version, so the first fill of a new slot always lays it out
        /// </summary>
        internal int Version = -1;

        // can the row do anything when clicked? a header bar or empty space does nothing
        internal bool CanClick => Clickable || CellSpots.Any(spot => spot.Click != null);
        internal bool Clickable;
        internal float Indent;     // where the label starts
        internal int CellCount;   // how many cells this row fills
        internal bool Marked;     // whether it has a marker
    }

    // how many rows fit on screen
    internal int Visible => visible;

    private readonly List<Button> heads = [];
    private readonly List<Row> rows = [];
    private readonly RectTransform area;

    private readonly RectTransform list;
    private MenuPage page;
    private Rect space;

    // each column's width: its share, or the widest of its text
    private float[] widths = new float[4];
    private readonly Image headRule;
    private readonly Image track;          // the draggable scrollbar: a track with a thumb that can set the place
    private readonly Image thumb;
    private readonly Image dialogBox;
    private readonly Grip grip;
    private float rowHeight;
    private float headsBottom;
    private float listHeight;
    private int first;            // the first row on screen
    private int visible;
    private int version;             // bumps on every layout, so a recycled row lays its positions out again
    private bool sectioned;       // the list has section bars, under which rows are set in
    private bool table;           // a plain table, which alternates the colour of its rows
    private bool tall;            // rows holding two lines are higher
    private bool pictures;        // rows made to hold a picture
    private bool wrapDescriptions; // a list with descriptions: wrapped onto more lines, with room between
    private RawImage picture;     // a page's own art, filling this list in place

    internal ListPart(MenuView view, Kit kit, RectTransform root)
    {
        this.view = view;
        this.kit = kit;
        this.root = root;
        dialogBox = kit.FramedBox("Dialog", root, 0.05f, 0.85f);
        Ui.SetActive(dialogBox, false);
        area = kit.Holder("Area", root);
        headRule = kit.Box("HeadRule", area, kit.Faded(0.6f));
        list = kit.Holder("List", area);
        track = kit.Box("Track", area, kit.Faded(0.25f));
        thumb = kit.Box("Thumb", area, kit.Faded(0.9f));
        // dragging the thumb sets the scroll place along the whole list
        grip = new Grip(track.rectTransform, thumb.rectTransform, kit.Size * 0.6f, along =>
        {
            int before = first;
            // along runs over the track, so with 30 entries and 10 visible, halfway gives a first
            // row of round(0.5 * 20) = 10
            first = Mathf.RoundToInt(along * Mathf.Max(0, page.Entries.Count - visible));
            if (first != before) FillRows();
        });
    }

    internal void Reset()
    {
        // only the scroll place; FillRows clamps it again to the entries there are
        first = 0;
    }

    // lays out the list area, its heads, scrollbar and row slots for the page shown
    internal void Layout(MenuPage shown, Rect content)
    {
        page = shown;
        float s = kit.Size;
        List<MenuEntry> entries = page.Entries;
        table = page.Columns.Count > 0;
        pictures = entries.Any(entry => entry.Picture != null);
        tall = table && (pictures || entries.Any(entry => !string.IsNullOrEmpty(entry.Sub)));
        // a description too long for a row is wrapped onto more lines instead of cut off, and
        // any entry with one gets the room of a tall row
        float room = content.width - s * 2f;
        wrapDescriptions = !table && entries.Any(entry =>
            !string.IsNullOrEmpty(entry.Description) && kit.Measure(entry.Description) * 0.9f > room);
        // the first true test wins, so a tall table ignores Dense; with s = 20 a tall row is 46
        // high and a plain table row 30
        rowHeight = s * (tall ? 2.3f : page.Dense ? 1.3f : table ? 1.5f : wrapDescriptions ? 3.3f
            : page.HasDescriptions ? 2.5f : 1.6f);
        MeasureColumns();
        // heads and their rule take their height out of the holder; how many rows then fit below
        float headsHeight = !page.HideHeads && table ? s * 1.6f : 0f;
        // measured against the heads' height before they are laid out, which must stay equal to
        // what LayoutHeads returns
        int fit = Mathf.Max(1, Mathf.FloorToInt((content.height - headsHeight) / rowHeight));
        // a dialog never scrolls, however many entries it has
        bool scrolls = !page.Dialog && entries.Count > fit;

        space = content;
        // taken before a dialog narrows the space, though a dialog never has a scrollbar
        if (scrolls) space.width -= s * 0.7f; // room for the scrollbar
        if (page.Dialog)
        {
            // a dialog sits on a box of its own, narrower than the screen and centred
            float width = Mathf.Min(space.width - s * 1.6f, s * 24f);
            float indent = (space.width - width) / 2f;
            space = new Rect(space.x + indent, space.y + s * 0.8f, space.width - indent * 2f, space.height - s * 0.8f);
        }
        Kit.Place(area, space);

        // columns, each with the width it asked for, or its share of the width
        for (int i = 1; i < page.Columns.Count; i++)
            if (page.Columns[i].Share > 0f) widths[i] = space.width * page.Columns[i].Share;

        // the heads sit side by side at the top, the rule under them, then the list below
        headsBottom = LayoutHeads();
        Kit.Place(list, 0f, headsBottom, space.width, space.height - headsBottom);
        sectioned = entries.Any(IsBar);
        listHeight = space.height - headsBottom;
        // a page picture takes the whole list, so no row slots are shown
        visible = page.Picture != null ? 0 : Mathf.Max(1, Mathf.FloorToInt(listHeight / rowHeight));
        version++; // rows updated in FillRows lay themselves out again

        LayoutPicture();

        // the scrollbar: the track here, the thumb placed as the rows fill
        Ui.SetActive(track, scrolls);
        Ui.SetActive(thumb, scrolls);
        if (scrolls)
            Kit.Place(track.rectTransform, space.width + s * 0.35f - kit.Thin * 2f, headsBottom, kit.Thin * 2f, listHeight);
        Ui.SetActive(dialogBox, page.Dialog);
        if (page.Dialog)
            Kit.Place(dialogBox.rectTransform, space.x - s * 0.8f, space.y - s * 0.8f,
                space.width + s * 1.6f, Mathf.Min(entries.Count, visible) * rowHeight + headsBottom + s * 1.6f);
        while (rows.Count < visible) rows.Add(NewRow());
        for (int i = 0; i < rows.Count; i++)
            if (i < visible) Ui.PinToTop(rows[i].Rect, 0f, i * rowHeight, 0f, rowHeight);
            else Ui.SetActive(rows[i].Rect, false);

        // the selection leaves with the page and comes back with it; a stale one, which
        // no longer names a row, goes to the equal one in this page or the first clickable one
        if (page.Pick != null && entries.Contains(page.Pick))
        {
            view.Focused = page.Pick;
            int place = entries.IndexOf(page.Pick);
            // an off-screen pick is scrolled to the second row, leaving one row above it; FillRows
            // clamps the far end
            if (place < first || place >= first + visible) first = Mathf.Max(0, place - 1);
        }
        if (view.Focused == null || !entries.Contains(view.Focused))
        {
            var before = view.Focused;
            // falls back to a non-header entry with the same label, then to the first clickable
            // one, and is null when there is none
            view.Focused = (before != null
                ? entries.FirstOrDefault(entry => !entry.IsHeader && entry.Label == before.Label)
                : null) ?? entries.FirstOrDefault(entry => !entry.IsHeader && view.ClickFor(entry) != null);
        }
    }

    // a page's own picture, centred and as large as its shape allows, in place of the rows
    private void LayoutPicture()
    {
        // the image is made on the first page that has a picture and reused after that
        if (page.Picture != null && picture == null) picture = kit.Icon(list);
        if (picture == null) return;
        Ui.SetActive(picture, page.Picture != null);
        if (page.Picture == null) return;
        picture.texture = page.Picture;
        picture.color = Color.white;
        // as wide as the height allows: with aspect 2, a 200 high list and 600 across, it is 400
        // by 200, set in by 100
        float width = Mathf.Min(space.width, listHeight * page.PictureAspect);
        float height = width / page.PictureAspect;
        Kit.Place(picture.rectTransform, (space.width - width) / 2f, (listHeight - height) / 2f, width, height);
    }

    // fills every row slot from page.Entries at the scroll place, hides those past the last entry,
    // and moves the thumb to match. Shading is by place, since a recycled slot has no place
    internal void FillRows()
    {
        List<MenuEntry> entries = page.Entries;
        int count = entries.Count;
        // the entries may have changed since the last fill, so the scroll place is clamped again
        first = Mathf.Clamp(first, 0, Mathf.Max(0, count - visible));
        for (int slot = 0; slot < visible; slot++)
        {
            Row row = rows[slot];
            int place = first + slot;
            Ui.SetActive(row.Rect, place < count);
            if (place < count) Fill(row, entries[place], Shaded(place));
        }
        // with 45 entries, 10 visible and first = 10, this reads "11-20 / 45"; it is empty when
        // all entries fit
        view.Where(count > visible ? $"{first + 1}-{Mathf.Min(count, first + visible)} / {count}" : "");
        // the thumb is as long as the share of the entries on screen, and sits where the
        // scroll place is between the first and last
        if (thumb.gameObject.activeSelf && count > visible)
        {
            // at least one size long; with a 300 high list, 10 visible of 40, it is 75 long and
            // travels (300 - 75) * first / 30
            float height = Mathf.Max(kit.Size, listHeight * visible / count);
            // count > visible here, so the divisor is never zero
            float sliceTop = (listHeight - height) * first / (count - visible);
            Kit.Place(thumb.rectTransform, space.width + kit.Size * 0.35f - kit.Thin * 3f,
                headsBottom + sliceTop, kit.Thin * 4f, height);
        }
    }

    // every other row of a plain table is shaded
    private bool Shaded(int index) => table && !sectioned && !page.Plain && index % 2 == 1;

    // moves the window of entries on screen by this many rows, as far as the entries allow at
    // the ends. Returns whether the page moved at all
    internal bool Scroll(int by)
    {
        int before = first;
        // false at either end, so the caller can hand the input on
        first = Mathf.Clamp(first + by, 0, Mathf.Max(0, page.Entries.Count - visible));
        if (first != before) FillRows();
        return first != before;
    }

    // a wheel tick over the rows scrolls them, but only once no clickable row on screen is left
    // in that direction
    internal bool ScrollFrom(Vector3 world, bool down)
    {
        bool over = false;
        for (int slot = 0; slot < visible && slot < rows.Count; slot++)
        {
            Row row = rows[slot];
            if (!row.Rect.gameObject.activeInHierarchy) continue;
            Rect bounds = row.Rect.rect;
            float at = row.Rect.InverseTransformPoint(world).y;
            // the point counts only if it lies over a row on screen
            if (at >= bounds.yMin && at <= bounds.yMax) over = true;
            // a clickable row still lies that way: no scroll
            else if (row.CanClick && (down ? at > bounds.yMax : at < bounds.yMin)) return false;
        }
        // Scroll runs only when the point is over a row
        return over && Scroll(down ? 1 : -1);
    }

    // from the row under the point, scrolls to the next section bar (or the previous one, or the
    // end of the list) and gives where the cursor should land: the first clickable row from
    // there, or the point itself. Returns false when no row lies under the point
    internal bool Jump(Vector3 world, bool forward, RectTransform frame, out Vector2 stand)
    {
        stand = default;
        int step = -1;
        for (int slot = 0; slot < visible && slot < rows.Count; slot++)
            if (MenuView.Under(rows[slot].Rect, world)) { step = first + slot; break; }
        List<MenuEntry> entries = page.Entries;
        if (step < 0 || entries.Count == 0) return false;
        // with no bar that way, the jump goes to the last or the first entry
        int goal = forward ? entries.Count - 1 : 0;
        if (forward)
        {
            for (int place = step + 1; place < entries.Count; place++)
                if (IsBar(entries[place])) { goal = place; break; }
        }
        else
        {
            // starting two back passes over the entry just above, so from the first row under a
            // bar the jump reaches the bar before it
            for (int place = step - 2; place >= 0; place--)
                if (IsBar(entries[place])) { goal = place; break; }
        }
        // near the end the goal may not reach the top, so the search starts at its own slot
        first = Mathf.Clamp(goal, 0, Mathf.Max(0, entries.Count - visible));
        FillRows();
        for (int slot = Mathf.Max(0, goal - first); slot < visible && slot < rows.Count; slot++)
            if (rows[slot].Rect.gameObject.activeInHierarchy && rows[slot].CanClick)
            { stand = RowPoint(frame, rows[slot]); return true; }
        // no clickable row from the goal on: the cursor stays where it was, and this still counts
        // as a jump
        stand = frame.InverseTransformPoint(world);
        return true;
    }

    // refreshes the live labels and cells of the rows on screen
    internal void Tick()
    {
        List<MenuEntry> entries = page.Entries;
        for (int slot = 0; slot < visible && slot < rows.Count; slot++)
        {
            int place = first + slot;
            if (place >= entries.Count) continue;
            MenuEntry entry = entries[place];
            // a live label changes only the text, so nothing is laid out again
            if (entry.LiveLabel != null) rows[slot].Label.text = entry.LiveLabel();
            if (entry.LiveCells == null) continue;
            string[] cells = entry.LiveCells();
            // cells equal in content keep the old array and skip the refill
            if (entry.Cells != null && cells.AsSpan().SequenceEqual(entry.Cells)) continue;
            // nothing changed, nothing to lay out again
            entry.Cells = cells;
            Fill(rows[slot], entry, Shaded(place));
            if (entry == view.Focused) view.DrawPanels(); // the panels follow the selected entry
        }
    }

    // the entry a hot spot belongs to: rows move with the scrolling, so the spot's own
    // entry is looked up again rather than trusted when it is clicked
    internal MenuEntry EntryOf(HotSpot spot)
    {
        // null for a spot that belongs to no row on screen, or to a slot past the last entry
        for (int slot = 0; slot < visible && slot < rows.Count; slot++)
            if (rows[slot].Spot == spot || rows[slot].CellSpots.Contains(spot))
                return first + slot < page.Entries.Count ? page.Entries[first + slot] : null;
        return null;
    }

    // everything on screen a hand can point at: the scrollbar, each head and each row
    internal HotSpot SpotAt(Vector3 world)
    {
        // the grip first, then the heads, then the rows; within a row the cells come first, since
        // they lie over its own spot
        HotSpot gripSpot = grip.At(world);
        if (gripSpot != null) return gripSpot;
        foreach (Button button in heads)
            if (button.Spot.Click != null && MenuView.Under(button.Rect, world))
                return MenuView.At(button.Spot, button.Rect);
        foreach (Row row in rows)
        {
            if (!MenuView.Under(row.Rect, world)) continue;
            // each cell has its own spot, lying over the label; only a clickable one does anything
            for (int i = 0; i < MaxCells; i++)
                if (row.CellSpots[i].Click != null && MenuView.Under(row.Cells[i].rectTransform, world))
                    return MenuView.At(row.CellSpots[i], row.Cells[i].rectTransform);
            // the first row under the point decides; the rows after it are not tried
            if (!row.Clickable) return null;
            Rect bounds = row.Rect.rect;
            if (!bounds.Contains(row.Rect.InverseTransformPoint(world))) return null;
            // the spot's area is set when it is hit, since the slot may have moved
            row.Spot.Space = row.Rect;
            row.Spot.Area = bounds;
            return row.Spot;
        }
        return null;
    }

    // the things a steering cursor can stop on: clickable heads, rows and cells, and the list's area
    internal void Targets(RectTransform frame, Steering steering)
    {
        foreach (Button button in heads)
            if (button.Spot.Click != null && button.Shown)
                steering.Add(frame, button.Rect, Zone.List, 0.5f);
        foreach (Row row in rows)
        {
            if (!row.Rect.gameObject.activeInHierarchy) continue;
            if (row.Clickable) steering.Add(frame, row.Rect, RowLocal(row), Zone.List);
            for (int i = 0; i < MaxCells; i++)
                if (row.CellSpots[i].Click != null)
                    steering.Add(frame, row.Cells[i].rectTransform, Zone.List, 0.5f);
        }
        steering.Area(frame, root, MenuView.ToLocal(root, space), Zone.List);
    }

    // the point a cursor stands at on a row: a little way into its label, past any picture
    private Vector2 RowLocal(Row row)
    {
        Rect rect = row.Rect.rect;
        float at = Mathf.Min(rect.width * 0.12f, kit.Size * 4f) + (pictures ? rowHeight : 0f);
        return new Vector2(rect.xMin + at, rect.center.y);
    }

    private Vector2 RowPoint(RectTransform frame, Row row) => frame.InverseTransformPoint(row.Rect.TransformPoint(RowLocal(row)));

    // the entries that divide a list into sections
    private static bool IsBar(MenuEntry entry) => entry.IsHeader && !string.IsNullOrEmpty(entry.Label);

    // lays the column heads out along the top of the list; returns the height they take
    private float LayoutHeads()
    {
        float s = kit.Size;
        int shown = page.HideHeads ? 0 : page.Columns.Count;
        for (int i = 0; i < shown; i++)
        {
            if (i == heads.Count)
            {
                var text = kit.Text("Head", area, s * 0.9f);
                text.color = kit.Faded(0.85f);
                heads.Add(new Button { Text = text });
            }
            // a copy per pass, since a for loop's variable is shared by every lambda made in it
            int column = i;
            Button button = heads[i];
            button.Text.text = page.Columns[i].Header;
            button.Text.alignment = page.Columns[i].AlignRight ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
            // clicking it sorts the list by that column
            button.Spot.Click = page.SortBy != null ? () => page.SortBy(column) : null;
            Ui.SetActive(button.Text, true);
            // head 0 runs from 0.4 sizes in to one character short of where the cell columns start
            if (i == 0) Kit.Place(button.Rect, s * 0.4f, 0f,
                space.width - s * 0.4f - RightOf(0) - kit.CharWidth, s * 1.3f);
            else Kit.Place(button.Rect, space.width - RightOf(i) - widths[i], 0f, widths[i], s * 1.3f);
        }
        // spare heads are hidden and lose their click, so SpotAt and Targets pass them over
        for (int i = shown; i < heads.Count; i++)
        {
            Ui.SetActive(heads[i].Text, false);
            heads[i].Spot.Click = null;
        }
        Ui.SetActive(headRule, shown > 0);
        Kit.Place(headRule.rectTransform, 0f, s * 1.35f, space.width, kit.Thin);
        return shown > 0 ? s * 1.6f : 0f;
    }

    // the width of each column laid out in a table
    private void MeasureColumns()
    {
        List<Column> columns = page.Columns;
        // the array is only enlarged; widths past the column count are left as they were and never
        // read
        if (widths.Length < columns.Count) widths = new float[columns.Count];
        // the same text is measured over and over: once per row, and again on every scroll
        var measured = new Dictionary<string, float>();
        float Measure(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0f;
            if (!measured.TryGetValue(value, out float width)) measured[value] = width = kit.Width(value);
            return width;
        }
        // a column is as wide as its widest cell or its header
        for (int i = 1; i < columns.Count; i++)
        {
            Column column = columns[i];
            float width = Measure(column.Header);
            foreach (MenuEntry entry in page.Entries)
                if (entry.Cells != null && i - 1 < entry.Cells.Length) width = Mathf.Max(width, Measure(entry.Cells[i - 1]));
            // with 6 chars wanted, 10 per char and a widest text of 45, the width is max(60, 55) =
            // 60; MaxChars 5 caps it at 50
            float wanted = Mathf.Max(column.Chars * kit.CharWidth, width + kit.CharWidth);
            widths[i] = column.MaxChars > 0 ? Mathf.Min(wanted, column.MaxChars * kit.CharWidth) : wanted;
        }
    }

    // how far a column's cell starts in, counting from the row's right edge
    private float RightOf(int column)
    {
        float width = kit.Size * 0.4f;
        // with s = 20, three columns and widths 60 and 80 for columns 1 and 2: RightOf(0) = 148,
        // RightOf(1) = 88, RightOf(2) = 8
        for (int i = page.Columns.Count - 1; i > column; i--) width += widths[i];
        return width;
    }

    // lays one entry over a row slot: label, sub-text, marker, description and cells
    private void Fill(Row row, MenuEntry entry, bool shaded)
    {
        float s = kit.Size;
        Color text = kit.Like.color;
        List<Column> columns = page.Columns;
        // how many cells this entry shows
        int cells = entry.IsHeader || entry.Cells == null ? 0 : Mathf.Min(MaxCells, columns.Count - 1);
        bool picture = pictures && !entry.IsHeader;
        // a label is set in past its picture, and further under section bars
        float inset = s * (sectioned && !entry.IsHeader ? 1.6f : 0.4f) + (picture ? rowHeight * 0.95f : 0f);
        // a second line only where it was laid out for one: everywhere else the widgets'
        // own wrapping lets it overrun, and the next row prints over its tail
        bool wrapping = tall && !entry.IsHeader && !string.IsNullOrEmpty(entry.Sub);

        bool selected = page.SelectRows && entry == view.Focused;
        row.Back.color = selected ? kit.Faded(0.3f)
            : IsBar(entry) ? kit.Faded(0.22f)
            : shaded && !entry.IsHeader ? kit.Faded(0.05f) : Color.clear;
        row.Label.text = entry.Label;
        row.Label.fontSize = entry.Big ? s * 1.3f : s;
        row.Label.color = entry.Dim ? kit.Faded(0.5f) : text;
        row.Sub.text = wrapping ? entry.Sub : "";
        row.Description.text = columns.Count == 0 ? entry.Description ?? "" : "";
        Action handler = view.ClickFor(entry);
        // on a selecting page a click selects the entry rather than running its handler, and then
        // only if it has one
        row.Spot.Click = page.SelectRows && !entry.IsHeader && handler != null ? () => view.Select(entry) : handler;
        row.Clickable = row.Spot.Click != null;
        row.Spot.AltClick = entry.AltClick;
        // a row's picture fits the height of the row as though it were square, framed at its left
        Ui.SetActive(row.PictureFrame, picture);
        if (picture)
        {
            float pictureSize = rowHeight * 0.8f;
            Kit.Place(row.PictureFrame, s * 0.3f, (rowHeight - pictureSize) / 2f, pictureSize, pictureSize);
            Ui.SetActive(row.Picture, entry.Picture != null);
            row.Picture.sprite = entry.Picture;
            row.Picture.color = entry.Dim ? kit.Faded(0.5f) : text;
        }

        // the sizes of a row change only with the layout version, the indent, the number of
        // cells and whether it has a marker
        bool marked = entry.Marker != Marker.None;
        bool moved = row.Version != version || row.Indent != inset || row.CellCount != cells || row.Marked != marked;
        row.Version = version;
        row.Indent = inset;
        row.CellCount = cells;
        row.Marked = marked;
        if (moved)
        {
            // the label stops short of the first cell column, and short of the marker as well
            float clear = cells > 0 ? RightOf(0) + kit.CharWidth : s * 0.4f;
            if (marked) clear += s * 1.9f; // room for the marker
            if (tall)
            {
                Ui.PinToTop(row.Label.rectTransform, inset, rowHeight * 0.1f, clear, s * 1.3f);
                Ui.PinToTop(row.Sub.rectTransform, inset + s * 0.1f, rowHeight * 0.1f + s * 1.25f, clear, s * 0.9f);
            }
            else
            {
                // in a table the label is centred on the row's own height
                float height = columns.Count > 0 ? Mathf.Max(rowHeight, s * 1.4f) : s * 1.4f;
                Ui.PinToTop(row.Label.rectTransform, inset, columns.Count > 0 ? 0f : s * 0.1f, clear, height);
            }
            row.Description.enableWordWrapping = wrapDescriptions;
            Ui.PinToTop(row.Description.rectTransform, inset + s * 1.2f, s * 1.3f, s * 0.4f, s * (wrapDescriptions ? 1.9f : 1f));
        }

        // the marker, drawn beside the label
        Ui.SetActive(row.Marker, entry.Marker != Marker.None);
        if (entry.Marker != Marker.None)
            kit.Marker(row.Marker, entry.Marker, row.Label, entry.Label, inset,
                tall ? s * 1.5f : rowHeight, row.Label.rectTransform.rect.width);

        int drawn = 0;
        for (int i = 0; i < MaxCells; i++)
        {
            TextMeshProUGUI cell = row.Cells[i];
            Ui.SetActive(cell, i < cells);
            // cleared on every fill, so a recycled slot never keeps the click of the entry it
            // showed before
            row.CellSpots[i].Click = null;
            if (i >= cells) continue;
            Column column = columns[i + 1];
            float width = widths[i + 1];
            // an entry with fewer cells than columns leaves the rest blank
            cell.text = entry.Cells != null && i < entry.Cells.Length ? entry.Cells[i] : "";
            cell.color = entry.Dim ? kit.Faded(0.5f) : text;
            if (moved)
            {
                cell.alignment = column.AlignRight ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
                Kit.PlaceRight(cell.rectTransform, RightOf(i + 1), 0f, width, rowHeight);
            }
            // a cell with text and a click of its own can be clicked
            if (entry.CellClicks != null && i < entry.CellClicks.Length && cell.text.Length > 0)
                row.CellSpots[i].Click = entry.CellClicks[i];
            // the icons sit at the edge of the icon column, up to two of them
            if (page.IconColumn == i + 1)
            {
                drawn = Mathf.Min(MaxIcons, entry.Icons);
                PlaceIcons(row, drawn, RightOf(i + 1) + width, rowHeight, cell.color);
            }
        }
        // without an icon column no icons are drawn, and every icon is hidden
        for (int i = drawn; i < MaxIcons; i++) Ui.SetActive(row.Icons[i], false);
    }

    // a row's icons, side by side from the column's edge, keeping the shape of their texture
    private void PlaceIcons(Row row, int count, float columnLeft, float height, Color colour)
    {
        float size = kit.Size * 0.95f;
        // the width comes from the first icon's texture alone, so every icon is expected to share
        // its shape
        float width = size * row.Icons[0].texture.width / row.Icons[0].texture.height;
        for (int i = 0; i < count; i++)
        {
            RawImage icon = row.Icons[i];
            icon.color = colour;
            Ui.SetActive(icon, true);
            // with a column edge of 148, icons 19 wide and s = 20, the offsets are 129 and then
            // 105
            Kit.PlaceRight(icon.rectTransform, columnLeft - (i + 1) * width - i * kit.Size * 0.25f,
                (height - size) / 2f, width, size);
        }
    }

    // builds one row slot, holding its label, sub-text, description, cells, icons and marker
    private Row NewRow()
    {
        float s = kit.Size;
        var row = new Row();
        row.Rect = kit.Holder("Row", list);
        row.Back = kit.Box("Back", row.Rect, Color.clear);
        Ui.Stretch(row.Back.rectTransform);
        row.PictureFrame = kit.Holder("Holder", row.Rect);
        kit.Outline(row.PictureFrame, kit.Thin, kit.Faded(0.6f));
        row.Picture = kit.Picture(row.PictureFrame);
        Ui.Stretch(row.Picture.rectTransform);
        // the picture sits 0.2 sizes inside the outline of its frame
        row.Picture.rectTransform.offsetMin = new Vector2(s * 0.2f, s * 0.2f);
        row.Picture.rectTransform.offsetMax = new Vector2(-s * 0.2f, -s * 0.2f);
        // hidden until a page with pictures fills the row
        Ui.SetActive(row.PictureFrame, false);
        row.Label = kit.Text("Label", row.Rect, s);
        row.Sub = kit.Text("Sub", row.Rect, s * 0.75f);
        row.Sub.color = kit.Faded(0.7f);
        row.Description = kit.Text("Description", row.Rect, s * 0.8f);
        row.Description.color = kit.Faded(0.6f);
        for (int i = 0; i < MaxCells; i++)
        {
            row.Cells[i] = kit.Text("Cell", row.Rect, s);
            row.CellSpots[i] = new HotSpot();
        }
        for (int i = 0; i < MaxIcons; i++)
        {
            row.Icons[i] = kit.Icon(row.Rect);
            row.Icons[i].texture = CursorArt.Hand();
        }
        row.Marker = kit.Icon(row.Rect);
        return row;
    }
}
