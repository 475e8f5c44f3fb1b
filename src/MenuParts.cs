/*
 * Builds and lays out the terminal menu's header, top bar and footer. BarPart stacks its rows of
 * tool buttons, an optional summary line with corner buttons, and pinned buttons by moving a
 * vertical cursor down, then returns that cursor so the next part starts below it. Along the way
 * it records the rectangle it covered and a PanelShift for steering. HeaderPart and FooterPart
 * hold fixed-height text, boxes and rules; their Tick methods rewrite the clock, credits and hint
 * text only when the source value has changed. Each part is built once; Layout runs per page and
 * Tick per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ClickableTerminal
{
	// The top bar, which has the tools, summary, corner and pinned buttons.
	internal class BarPart
	{
		/// <summary>
		/// Used only for ClickFor, which turns sidebar and pinned entries into click handlers.
		/// </summary>
		private readonly MenuView view;
		private readonly Kit kit;

		/// <summary>
		/// Each pool is filled between Start and Done, with one Next for every button shown in that
		/// pass.
		/// </summary>
		private readonly Buttons tools;
		private readonly Buttons pinned;
		private readonly Image summaryBox;
		private readonly TextMeshProUGUI summary;
		private readonly Buttons corners;

		// The space the bar takes, used for steering out of it.
		private Rect area;
		/// <summary>
		/// Set by Layout to 1.9 sizes only when the corners stand alone beside the panels, with no
		/// summary and nothing pinned; otherwise 0.
		/// </summary>
		internal float PanelShift { get; private set; }

		internal BarPart(MenuView view, Kit kit, RectTransform root)
		{
			this.view = view;
			this.kit = kit;

			tools = new Buttons(kit, root, "Tool", kit.Size * 0.85f);
			pinned = new Buttons(kit, root, "Pinned", kit.Size);
			summaryBox = kit.FramedBox("Summary", root, 0.05f, 0.8f);
			summary = kit.Text("Text", summaryBox.rectTransform, kit.Size);
			Ui.Stretch(summary.rectTransform);
			summary.margin = new Vector4(kit.Size * 0.5f, 0f, kit.Size * 0.5f, 0f);
			corners = new Buttons(kit, root, "Corner", kit.Size * 0.9f);
		}

		// Lays out the part and returns where the next one starts.
		internal float Layout(MenuPage page, Rect space, bool sideShown, bool panelsShown)
		{
			float size = kit.Size;
			float margin = kit.Margin;
			float width = space.width;
			float top = space.y;

			tools.Start();
			// Sidebar entries become tool buttons while the sidebar itself is hidden, and they
			// come before the page's own tools.
			var tabs = new List<ToolButton>();
			if (page.Sidebar != null && !sideShown)
			{
				foreach (MenuEntry entry in page.Sidebar)
				{
					tabs.Add(new ToolButton { Label = entry.Label, Active = entry.Active, Click = view.ClickFor(entry) });
				}
			}
			tabs.AddRange(page.Tools);

			float x = margin;
			foreach (ToolButton tool in tabs)
			{
				Button button = tools.Next();
				// The label's preferred width plus one size of padding; with size 20 and a 60-wide
				// label the seat is 80.
				float seat = button.Text.GetPreferredValues(tool.Label).x + size;

				// Wraps when the next one would leave the width.
				if (x > margin && x + seat > width - margin)
				{
					x = margin;
					top += size * 1.7f;
				}

				button.Text.text = tool.Label;
				button.Text.color = tool.Off ? kit.Faded(0.45f) : kit.Like.color;
				button.Box.color = kit.Faded(tool.Active ? 0.3f : 0.04f);
				Ui.TintOutline(button.Frame, kit.Faded(tool.Off ? 0.35f : 0.85f));
				button.Spot.Click = tool.Click;
				Ui.SetActive(button.Box, true);

				Kit.Place(button.Rect, x, top, seat, size * 1.45f);
				x += seat + size * 0.5f;
			}
			tools.Done();

			// Rows advance by 1.7 sizes while wrapping, but the whole tools block is followed by
			// 1.9 sizes, and only if it shows any button.
			if (tabs.Count > 0) top += size * 1.9f;

			// A page with one plain pinned entry shows it as the summary.
			MenuEntry flat = page.Pinned.Count == 1 && page.Pinned[0].Flat ? page.Pinned[0] : null;
			string summary = flat != null ? flat.Label : page.Summary;
			bool showsSummary = !string.IsNullOrEmpty(summary);
			bool showsCorners = page.Corners.Count > 0;

			// Where the summary stops, which depends on how the corners are laid out.
			float clears = panelsShown ? margin + size * 10.4f : margin;

			Ui.SetActive(summaryBox, showsSummary);

			corners.Start();
			if (showsCorners)
			{
				int count = page.Corners.Count;
				// Without panels each corner gets 7 sizes plus 0.4-size gaps; with size 10 and 3
				// corners, need is 218 and each is 70. With panels the 10 sizes are shared, so
				// each is (100-8)/3, about 30.7.
				float need = panelsShown ? size * 10f : size * 7f * count + size * 0.4f * (count - 1);
				float each = (need - size * 0.4f * (count - 1)) / count;
				// Corners are right-aligned, starting need away from the right margin.
				float edge = width - margin - need;
				foreach (ToolButton corner in page.Corners)
				{
					Button button = corners.Next();
					kit.Style(button, corner, 0.06f);
					Kit.Place(button.Rect, edge, top, each, size * 1.5f);
					edge += each + size * 0.4f;
				}
				// The summary then stops 0.4 sizes short of the first corner.
				if (!panelsShown) clears = margin + need + size * 0.4f;
			}
			corners.Done();

			// Shared by the summary box and, for a flat pinned entry, the invisible button laid
			// over it.
			var box = new Rect(margin, top, width - margin - clears, size * 1.5f);

			if (showsSummary)
			{
				this.summary.text = summary;
				Kit.Place(summaryBox.rectTransform, box);
			}
			// Only corners beside the panels leave the line free and move the
			// panels down instead.
			PanelShift = !showsSummary && showsCorners && panelsShown && page.Pinned.Count == 0 ? size * 1.9f : 0f;
			// Uses the same test as PanelShift, so the line advances when a summary or corners
			// show, except when the panels are moved down instead.
			if ((showsSummary || showsCorners) && !(!showsSummary && showsCorners && panelsShown && page.Pinned.Count == 0))
			{
				top += size * 1.9f;
			}

			pinned.Start();
			if (flat != null)
			{
				Button button = pinned.Next();
				// A transparent, unmarked button over the summary box, so clicking the summary
				// acts on the flat entry.
				button.Text.text = "";
				button.Box.color = Color.clear;
				Ui.TintOutline(button.Frame, Color.clear);
				button.Spot.Click = view.ClickFor(flat);
				button.Spot.AltClick = flat.AltClick;
				Ui.SetActive(button.Box, true);
				Ui.SetActive(button.Marker, false);
				Kit.Place(button.Rect, box);
			}
			else
			{
				// Otherwise pinned entries get their own wrapped rows, and top moves below them.
				top = LayoutPinned(page, top, width);
			}
			pinned.Done();

			// When PanelShift is taken, only the corner strip at the right counts as bar;
			// otherwise it is everything from the part's top down to the cursor.
			area = PanelShift > 0f
				? new Rect(width - margin - size * 10.4f, space.y, size * 10.4f, size * 1.5f)
				: new Rect(0f, space.y, width, top - space.y);
			return top;
		}

		// Buttons for what is pinned, wrapping onto new lines.
		private float LayoutPinned(MenuPage page, float top, float width)
		{
			float size = kit.Size;
			float margin = kit.Margin;
			float x = margin;
			float mark = size * 1.5f;
			float room = size * 0.95f;

			foreach (MenuEntry entry in page.Pinned)
			{
				Button button = pinned.Next();
				bool marked = entry.Marker != Marker.None;
				// Text width plus 1.2 sizes, plus marker room when marked; size 20, a 50-wide
				// label and a marker give 50 + 24 + 19 + 6 = 99.
				float seat = button.Text.GetPreferredValues(entry.Label).x
				    + size * 1.2f + (marked ? room + size * 0.3f : 0f);

				if (x > margin && x + seat > width - margin)
				{
					x = margin;
					top += size * 1.8f;
				}

				button.Text.text = entry.Label;
				button.Text.alignment = TextAlignmentOptions.Left;
				button.Text.margin = new Vector4(size * 0.6f, 0f, 0f, 0f);
				button.Text.color = entry.Dim ? kit.Faded(0.5f) : kit.Like.color;
				button.Box.color = kit.Faded(0.06f);
				Ui.TintOutline(button.Frame, kit.Faded(0.85f));
				button.Spot.Click = view.ClickFor(entry);
				button.Spot.AltClick = entry.AltClick;
				Ui.SetActive(button.Box, true);

				Kit.Place(button.Rect, x, top, seat, mark);

				Ui.SetActive(button.Marker, marked);
				// The marker is sized 0.6 sizes and fits the 1.5-size button height, with no width
				// limit.
				if (marked) kit.Marker(button.Marker, entry.Marker, button.Text, entry.Label, size * 0.6f, mark, float.MaxValue);

				x += seat + size * 0.5f;
			}
			// The row height is added only when something is pinned, so an empty pinned list takes
			// no space.
			bool reserve = page.Pinned.Count > 0;
			return top + (reserve ? size * 1.9f : 0f);
		}

		internal HotSpot SpotAt(Vector3 world)
		{
			// Returns the first hit, checking tools, then pinned, then corners.
			return MenuView.SpotAt(tools, world) ?? MenuView.SpotAt(pinned, world) ?? MenuView.SpotAt(corners, world);
		}

		internal void Targets(RectTransform frame, RectTransform root, Steering steering)
		{
			MenuView.Targets(frame, tools, Zone.Bar, steering);
			MenuView.Targets(frame, pinned, Zone.Bar, steering);
			MenuView.Targets(frame, corners, Zone.Bar, steering);
			// The area the stick has to cross to leave the bar.
			if (area.height > 0f) steering.Area(frame, root, MenuView.ToLocal(root, area), Zone.Bar);
		}
	}

	// The rule along the bottom, what is typed, and the hint and position text.
	internal class FooterPart
	{
		private readonly Kit kit;
		private readonly TextMeshProUGUI typed;
		private readonly TextMeshProUGUI position;
		private string hint;
		private string[] hintFor;
		private TMP_SpriteAsset hintIcons;

		/// <summary>
		/// Covers the typed and position lines, which sit from 0.4 to 1.7 sizes, and the rule at
		/// 1.9 sizes.
		/// </summary>
		internal float Height { get { return kit.Size * 2.3f; } }
		private string where = "";

		internal FooterPart(Kit kit, RectTransform root)
		{
			this.kit = kit;
			var rule = kit.Box("FootRule", root, kit.Faded(0.8f));
			rule.rectTransform.anchorMin = Vector2.zero;
			rule.rectTransform.anchorMax = new Vector2(1f, 0f);
			rule.rectTransform.pivot = Vector2.zero;
			rule.rectTransform.anchoredPosition = new Vector2(kit.Margin, kit.Size * 1.9f);
			rule.rectTransform.sizeDelta = new Vector2(-kit.Margin * 2f, kit.Thin);

			typed = kit.Text("Typed", root, kit.Size);
			AlongBottom(typed.rectTransform);
			position = kit.Text("Position", root, kit.Size * 0.85f);
			position.alignment = TextAlignmentOptions.Right;
			position.color = kit.Faded(0.75f);
			AlongBottom(position.rectTransform);
		}

		internal void SetTyped(string text)
		{
			// Shows a prompt and a trailing underscore, and is assigned only when it differs, so
			// an unchanged value is not set again every frame.
			string wrote = "> " + text + "_";
			if (typed.text != wrote) typed.text = wrote;
		}

		internal void SetHint(string pageHint)
		{
			// Stored so Draw can rewrite it with the current pad's names.
			hint = pageHint;
			Draw();
		}

		internal void SetWhere(string text)
		{
			where = text ?? "";
			Draw();
		}

		internal void Tick()
		{
			// Redrawn when the pad in use or its icons change.
			if (hintFor != Pad.Names || hintFor != null && !ReferenceEquals(hintIcons, PadIcons.Sheet)) Draw();
		}

		private void Draw()
		{
			// Records what this draw used, so Tick can tell when to draw again.
			hintFor = Pad.Names;
			hintIcons = PadIcons.Sheet;
			if (hintIcons != null && position.spriteAsset != hintIcons) position.spriteAsset = hintIcons;
			// An empty hint leaves only the position text; otherwise the rewritten hint comes
			// first, with three spaces before the position.
			position.text = string.IsNullOrEmpty(hint) ? where : Pad.Words(hint) + "   " + where;
		}

		private void AlongBottom(RectTransform rect)
		{
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = new Vector2(1f, 0f);
			rect.pivot = Vector2.zero;
			rect.anchoredPosition = new Vector2(kit.Margin, kit.Size * 0.4f);
			rect.sizeDelta = new Vector2(-kit.Margin * 2f, kit.Size * 1.3f);
		}
	}

	// The title and subtitle along the top, the clock, and the credits box.
	internal class HeaderPart
	{
		private readonly Kit kit;
		private readonly Terminal terminal;

		private readonly TextMeshProUGUI title;
		private readonly TextMeshProUGUI subtitle;
		private readonly TextMeshProUGUI clock;
		private readonly Image creditsBox;
		private readonly TextMeshProUGUI credits;
		private readonly Image rule;
		private UnityEngine.UI.Graphic gameCreditsBox;
		private bool gameCreditsHidden;

		// Where the space under this part starts.
		internal float Bottom { get { return kit.Head * 3f; } }

		/// <summary>
		/// A value the game total is not expected to hold, so the next Tick writes the amount.
		/// </summary>
		int shownCredits = int.MinValue;

		internal HeaderPart(Kit kit, Terminal terminal, RectTransform root)
		{
			this.kit = kit;
			this.terminal = terminal;
			float head = kit.Head;

			title = kit.Text("Title", root, head * 1.5f);
			title.enableAutoSizing = true;
			title.fontSizeMax = head * 1.5f;
			title.fontSizeMin = head * 0.6f;
			title.overflowMode = TextOverflowModes.Ellipsis;

			subtitle = kit.Text("Subtitle", root, head * 0.7f);
			subtitle.color = kit.Faded(0.75f);

			clock = kit.Text("Clock", root, head * 0.7f);
			clock.alignment = TextAlignmentOptions.Right;

			creditsBox = kit.Box("Credits", root, new Color(0f, 0f, 0f, 0.45f));
			kit.Outline(creditsBox.rectTransform, kit.Thin, kit.Like.color);
			credits = kit.Text("Amount", creditsBox.rectTransform, head * 0.95f);
			credits.alignment = TextAlignmentOptions.Center;
			credits.enableAutoSizing = true;
			credits.fontSizeMax = head * 0.95f;
			credits.fontSizeMin = head * 0.5f;
			// Keeps the amount off the left and right edges of the box.
			Ui.Stretch(credits.rectTransform);
			credits.margin = new Vector4(head * 0.2f, 0f, head * 0.2f, 0f);

			rule = kit.Box("Rule", root, kit.Faded(0.8f));
		}

		internal void Layout(MenuPage page, float width)
		{
			float head = kit.Head;
			float margin = kit.Margin;
			bool hasSubtitle = !string.IsNullOrEmpty(page.Subtitle);

			title.text = "> " + page.Title;
			subtitle.text = page.Subtitle ?? "";
			Ui.SetActive(subtitle, hasSubtitle);

			// Ends early to leave room for the credits box on the same line.
			Kit.Place(title.rectTransform, margin, hasSubtitle ? head * 0.1f : head * 0.35f, width - margin - head * 18.6f, head * 1.7f);
			Kit.Place(subtitle.rectTransform, margin + head * 1.1f, head * 1.75f, width - margin * 2f - head * 6.1f, head * 0.8f);
			// The clock starts 20 heads from the left and is right-aligned in the space left.
			Kit.Place(clock.rectTransform, head * 20f, head * 1.75f, width - head * 20f - margin, head * 0.8f);

			float creditsHeight = head * 1.5f * 0.75f;
			// With head 20, the box is 22.5 high and its top is 6 + 3.75 = 9.75 down from the top.
			Kit.PlaceRight(creditsBox.rectTransform, head * 13.6f, head * 0.3f + (head - head * 0.75f) * 0.75f, head * 4.6f, creditsHeight);
			Kit.Place(rule.rectTransform, margin, head * 2.6f, width - margin * 2f, kit.Thin);

			// Forces the amount through even when it is the same as last time.
			shownCredits = int.MinValue;
		}

		internal void Tick()
		{
			// A null clock shows as empty text.
			string when = StatusPanel.Clock() ?? "";
			if (clock.text != when) clock.text = when;

			if (terminal.groupCredits != shownCredits)
			{
				shownCredits = terminal.groupCredits;
				credits.text = "$" + shownCredits;
			}
		}

		internal void ShowGameCredits(bool show)
		{
			TextMeshProUGUI original = terminal.topRightText;
			// Leaves without changing anything when there is no original text or when it is
			// already in the requested state; since gameCreditsHidden starts false, a first call
			// that shows does nothing.
			if (original == null || gameCreditsHidden == !show) return;
			if (gameCreditsBox == null)
			{
				// Looked up only while no box is cached; if none is found, only the original text
				// is toggled.
				UnityEngine.RectTransform box = Ui.CreditsBox(original);
				gameCreditsBox = box != null ? box.GetComponent<UnityEngine.UI.Graphic>() : null;
			}
			gameCreditsHidden = !show;
			original.enabled = show;
			if (gameCreditsBox != null) gameCreditsBox.enabled = show;
		}
	}
}
