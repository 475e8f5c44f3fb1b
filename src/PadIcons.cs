using System.Collections.Generic;
using HarmonyLib;
using LethalCompanyInputUtils.Glyphs;
using TMPro;
using UnityEngine;

namespace ClickableTerminal
{
	internal static class PadIcons
	{
		// Controller buttons that get an icon, each drawn from one sprite sheet.
		internal const int South = 0, West = 1, North = 2, East = 3, Select = 4;

		private static readonly string[] Controls =
		  { "buttonSouth", "buttonWest", "buttonNorth", "buttonEast", "select" };

		// Icons only come from InputUtils, so nothing is looked up without it.
		private static readonly bool HasInputUtils = BepInEx.Bootstrap.Chainloader.PluginInfos
			.ContainsKey("com.rune580.LethalCompanyInputUtils");

		private static readonly Sprite[] Sprites = new Sprite[Controls.Length];
		private static object builtFor;
		private static TMP_SpriteAsset sheet;
		private static bool broken;

		internal static Sprite Get(int button) { Refresh(); return Sprites[button]; }

		// Null without a sheet so nothing writes the tag and names show instead.
		internal static TMP_SpriteAsset Sheet { get { Refresh(); return sheet; } }

		// What text says to draw a button, or null when there is no icon for it.
		internal static string Markup(int button)
		{
			bool has = Sheet != null && Sprites[button] != null;
			return has ? $"<sprite name=\"pad{button}\" tint=1>" : null;
		}

		private static void Refresh()
		{
			// After one failure, icons stay off for the rest of the session.
			if (!HasInputUtils || broken) return;

			try { FromInputUtils(); }
			catch (System.Exception e)
			{
				broken = true;
				sheet = null;
				// Cleared so that Markup gives null and no half-built sprites are drawn.
				System.Array.Clear(Sprites, 0, Sprites.Length);
				Plugin.Log.LogWarning($"Controller icons from InputUtils could not be used, button names are written instead: {e}");
			}
		}

		// Only reached with InputUtils installed. Keeps its types off every path
		// that runs without it.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void FromInputUtils()
		{
			ControllerGlyph set = ControllerGlyph.GetBestMatching();
			// Refresh runs on every Get and Sheet, so the sheet is rebuilt only when the best
			// matching glyph set is a different object from the one it was built for.
			if (set == builtFor) return;

			builtFor = set;
			// The old sheet's texture, material and asset are destroyed before the new one is
			// made, since they are hidden objects that nothing else frees.
			if (sheet != null)
			{
				Object.Destroy(sheet.spriteSheet);
				Object.Destroy(sheet.material);
				Object.Destroy(sheet);
			}
			for (int i = 0; i < Controls.Length; i++)
			{
				Sprites[i] = set != null ? set["<Gamepad>/" + Controls[i]] : null;
			}
			sheet = Build();
		}

		private static TMP_SpriteAsset Build()
		{
			int cell = 0, found = 0;
			foreach (Sprite sprite in Sprites)
			{
				if (sprite == null) continue;
				found++;
				cell = Mathf.Max(cell,
					Mathf.CeilToInt(sprite.textureRect.width),
					Mathf.CeilToInt(sprite.textureRect.height));
			}
			if (found == 0) return null;

			// One cell per button in a single row.
			int pad = cell + 2;
			var atlas = new Texture2D(Sprites.Length * pad, pad, TextureFormat.RGBA32, false)
			{ name = "ClickableTerminal Pad Icons" };
			// Fills the atlas with transparent pixels so the gaps between cells stay empty.
			atlas.SetPixels32(new Color32[atlas.width * atlas.height]);

			var asset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
			asset.name = atlas.name;
			asset.hashCode = TMP_TextUtilities.GetSimpleHashCode(asset.name);
			AccessTools.Field(typeof(TMP_SpriteAsset), "m_Version")?.SetValue(asset, "1.1.0");

			var readable = new Dictionary<Texture, Texture2D>();
			for (int i = 0; i < Sprites.Length; i++)
			{
				Sprite sprite = Sprites[i];
				if (sprite == null) continue;

				Rect r = sprite.textureRect;
				int w = Mathf.RoundToInt(r.width), h = Mathf.RoundToInt(r.height);
				int x = i * pad;

				// Textures are usually not readable.
				if (!readable.TryGetValue(sprite.texture, out Texture2D copy))
				{
					readable[sprite.texture] = copy = Readable(sprite.texture);
				}
				atlas.SetPixels(x, 0, w, h,
					copy.GetPixels(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), w, h));

				var glyph = new TMP_SpriteGlyph
				{
					index = (uint)asset.spriteGlyphTable.Count,
					metrics = new UnityEngine.TextCore.GlyphMetrics(w, h, 0, h * 0.8f, w),
					glyphRect = new UnityEngine.TextCore.GlyphRect(x, 0, w, h),
					scale = 1.0f,
					atlasIndex = 0
				};
				asset.spriteGlyphTable.Add(glyph);
				// The name must match the tag Markup writes.
				asset.spriteCharacterTable.Add(new TMP_SpriteCharacter(0xFFFE, glyph)
				{ name = $"pad{i}", scale = 1.1f });
			}
			// After this, the atlas can no longer be written to from script.
			atlas.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			foreach (var read in readable.Values)
			{
				Object.Destroy(read);
			}

			// TMP's sprite shader, or the one of its default sprite asset when it
			// cannot be found by name.
			Shader shader = Shader.Find("TextMeshPro/Sprite");
			if (shader == null && TMP_Settings.defaultSpriteAsset != null
			    && TMP_Settings.defaultSpriteAsset.material != null)
			{
				shader = TMP_Settings.defaultSpriteAsset.material.shader;
			}
			asset.spriteSheet = atlas;
			asset.material = new Material(shader != null ? shader : Shader.Find("UI/Default"))
			{ name = asset.name, mainTexture = atlas,
			  hideFlags = HideFlags.HideAndDontSave };
			asset.hideFlags = HideFlags.HideAndDontSave;
			atlas.hideFlags = HideFlags.HideAndDontSave;
			asset.UpdateLookupTables();
			return asset;
		}

		// Copies a texture through a render target sized to it, so its pixels can
		// be read.
		private static Texture2D Readable(Texture source)
		{
			var target = RenderTexture.GetTemporary(source.width, source.height, 0,
				RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
			var was = RenderTexture.active;
			Graphics.Blit(source, target);
			// ReadPixels reads from the active render target. The old target is put back
			// afterwards so other drawing is not redirected.
			RenderTexture.active = target;

			var copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
			copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
			copy.Apply();

			RenderTexture.active = was;
			RenderTexture.ReleaseTemporary(target);
			return copy;
		}
	}
}
