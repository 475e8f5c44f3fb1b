// Stand-in for TextMeshPro (TMPro) and UnityEngine.TextCore: text components that keep what is set on them, measured
// plainly and consistently (a fixed advance per character, a fixed line height, rich-text tags taking no room,
// wrapping at word breaks within a width), with a textInfo of lines and characters laid out the same way.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.TextCore
{
    public struct GlyphMetrics
    {
        public float width, height, horizontalBearingX, horizontalBearingY, horizontalAdvance;
        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        { this.width = width; this.height = height; horizontalBearingX = bearingX; horizontalBearingY = bearingY; horizontalAdvance = advance; }
    }

    public struct GlyphRect
    {
        public int x, y, width, height;
        public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, Midline = 4610, BottomLeft = 1025 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex, lastCharacterIndex;
        public float ascender, descender, lineHeight;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public Vector3 bottomLeft, topRight;
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>The stand-in's measure: each character's advance and each line's height, as parts of the font size.</summary>
        public const float Advance = 0.6f, LineHeight = 1.25f;
        private static readonly Regex Tags = new Regex("<noparse>(.*?)</noparse>|<[^>]*>", RegexOptions.Singleline);

        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        /// <summary>
        /// Stored only: every measure below uses fontSize, whereas TextMeshPro with auto sizing
        /// picks a size between fontSizeMin and fontSizeMax that fits the rect.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        /// <summary>
        /// Stored only: lines that run past the rect stay in textInfo, with none of the ellipsis or
        /// truncation TextMeshPro would apply.
        /// </summary>
        public TextOverflowModes overflowMode { get; set; }
        public TMP_FontAsset font { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }

        /// <summary>The text as drawn: rich-text tags take no room, and what stands inside noparse stays as written.</summary>
        public static string Plain(string text) => Tags.Replace(text ?? "", tag => tag.Groups[1].Value);

        private float Width => rectTransform.rect.width - margin.x - margin.z;

        /// <summary>The drawn lines of a text within a width (0: no wrapping), each a list of the plain text's indexes.</summary>
        internal List<(int start, int length)> Lines(string plain, float width, float size)
        {
            var lines = new List<(int, int)>();
            int perLine = width > 0 && enableWordWrapping ? Math.Max(1, (int)Math.Floor(width / (size * Advance) + 1e-3)) : int.MaxValue;
            int start = 0;
            for (int at = 0; at <= plain.Length; at++)
            {
                if (at < plain.Length && plain[at] != '\n') continue;
                // One source line, wrapped at spaces where it runs past the width.
                int from = start;
                while (at - from > perLine)
                {
                    int cut = plain.LastIndexOf(' ', from + perLine, perLine);
                    if (cut <= from) cut = from + perLine; else cut++;
                    lines.Add((from, cut - from));
                    from = cut;
                }
                lines.Add((from, at - from));
                start = at + 1;
            }
            return lines;
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(text);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0, 0);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(text, width, height);
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string plain = Plain(text);
            var lines = Lines(plain, width, fontSize);
            int longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, plain.Substring(line.start, line.length).TrimEnd().Length);
            return new Vector2(longest * fontSize * Advance + margin.x + margin.z, lines.Count * fontSize * LineHeight + margin.y + margin.w);
        }

        public float preferredHeight => GetPreferredValues(text, Width, 0).y;

        /// <summary>The lines and characters as laid out in the rect, from its top left inside the margins.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                string plain = Plain(text);
                Rect area = rectTransform.rect;
                float size = fontSize, line = size * LineHeight, advance = size * Advance;
                var lines = Lines(plain, Width, size);
                var info = new TMP_TextInfo
                {
                    lineCount = lines.Count,
                    characterInfo = new TMP_CharacterInfo[plain.Length], lineInfo = new TMP_LineInfo[lines.Count]
                };
                float left = area.xMin + margin.x, top = area.yMax - margin.y;
                for (int number = 0; number < lines.Count; number++)
                {
                    var (start, length) = lines[number];
                    float ascender = top - number * line, descender = ascender - line;
                    info.lineInfo[number] = new TMP_LineInfo
                    {
                        firstCharacterIndex = start, lastCharacterIndex = start + length - 1, ascender = ascender, descender = descender, lineHeight = line
                    };
                    for (int at = 0; at < length; at++)
                    {
                        int index = start + at;
                        info.characterInfo[index] = new TMP_CharacterInfo
                        {
                            character = plain[index], bottomLeft = new Vector3(left + at * advance, descender), topRight = new Vector3(left + (at + 1) * advance, ascender)
                        };
                    }
                    // The line break that ends it belongs to it.
                    if (start + length < plain.Length)
                        info.characterInfo[start + length] = new TMP_CharacterInfo { character = plain[start + length],
                            bottomLeft = new Vector3(left + length * advance, descender), topRight = new Vector3(left + length * advance, ascender) };
                }
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_InputField : Selectable
    {
        private string value = "";
        public TMP_Text textComponent { get; set; }
        public string text
        {
            get => value;
            set
            {
                this.value = value ?? "";
                if (textComponent != null) textComponent.text = this.value;
                onValueChanged?.Invoke(this.value);
            }
        }
        public bool isFocused { get; private set; }
        public event Action<string> onValueChanged;
        public event Action<string> onSubmit;

        // Enter on the focused field submits what it holds, once the frame's scripts have seen the key.
        private void LateUpdate()
        {
            // Only Enter is handled: typed characters never reach the field in this stub, so its
            // text changes only through the setter.
            var keys = UnityEngine.InputSystem.Keyboard.current;
            if (isFocused && interactable && keys != null && (keys.enterKey.wasPressedThisFrame || keys.numpadEnterKey.wasPressedThisFrame))
                onSubmit?.Invoke(value);
        }
        /// <summary>
        /// Focus is given at once here, whereas TextMeshPro's input field activates on its next
        /// update.
        /// </summary>
        public void ActivateInputField() { if (interactable) isFocused = true; }
        public void DeactivateInputField() => isFocused = false;
        public override void Select() { if (interactable) isFocused = true; }
    }

    public class TMP_SpriteGlyph
    {
        public uint index;
        public UnityEngine.TextCore.GlyphMetrics metrics;
        public UnityEngine.TextCore.GlyphRect glyphRect;
        public float scale;
        public int atlasIndex;
    }

    public class TMP_SpriteCharacter
    {
        public TMP_SpriteCharacter(uint unicode, TMP_SpriteGlyph glyph) { this.unicode = unicode; this.glyph = glyph; }
        public uint unicode;
        public TMP_SpriteGlyph glyph;
        public string name;
        public float scale = 1f;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        private string m_Version;
        public int hashCode;
        public Texture spriteSheet;
        public Material material;
        public List<TMP_SpriteGlyph> spriteGlyphTable { get; } = new List<TMP_SpriteGlyph>();
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; } = new List<TMP_SpriteCharacter>();
        /// <summary>
        /// Empty here, whereas TextMeshPro rebuilds the asset's glyph and character lookup
        /// dictionaries from the two tables.
        /// </summary>
        public void UpdateLookupTables() { }
    }

    public static class TMP_Settings
    {
        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
    }

    public static class TMP_TextUtilities
    {
        public static int GetSimpleHashCode(string s)
        {
            int hash = 0;
            foreach (char c in s) hash = ((hash << 5) + hash) ^ c;
            return hash;
        }
    }
}
