// The UI helpers live in the namespace UI; it is imported for every file of the game so that the helpers (and their
// extension forms such as label.GetTextSize()) are reached as UIUtil everywhere, while the files that say
// "using UIUtil = UI.Util;" keep their alias.
global using UI;

using System.Globalization;
using UnityEngine;

namespace UI
{
	public static class UIUtil
	{
		public static void GetComponent<T>(this MonoBehaviour obj, out T component, string path) where T : Component
		{
			component = null;
			obj.GetComponent(ref component, path);
		}

		// currency and stat symbols, put in front of the amounts
		public const string ScSymbol = "$";
		public const string HcSymbol = "G";
		public const string RpSymbol = "RP";
		public const string FpSymbol = "FP";
		public const string SuitSymbol = "S";
		public const string EnSymbol = "E";

		public static readonly Color ScColor = new Color(0.55f, 0.9f, 0.35f);
		public static readonly Color HcColor = new Color(1f, 0.8f, 0.2f);
		public static readonly Color RpColor = new Color(0.35f, 0.75f, 1f);

		private static UIRoot _root;

		#region Screen

		/// UI height of the screen, in the units of the widgets (the root's active height)
		public static float ScreenHeight()
		{
			if (_root == null)
			{
				_root = Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
			}
			return _root != null ? (float)_root.activeHeight : (float)Screen.height;
		}

		public static float ScreenWidth()
		{
			return ScreenHeight() * Screen.width / Mathf.Max(1, Screen.height);
		}

		/// size of one screen pixel in UI units
		public static float PixelsToLocal()
		{
			return ScreenHeight() / Mathf.Max(1, Screen.height);
		}

		/// viewport point (0..1) to UI coordinates with the origin at the centre of the screen
		public static Vector2 ViewportPointToScreenPoint(Vector2 viewportPoint)
		{
			return new Vector2((viewportPoint.x - 0.5f) * ScreenWidth(), (viewportPoint.y - 0.5f) * ScreenHeight());
		}

		#endregion

		#region Widgets (a widget's size is its scale)

		public static float GetWidth(this UIWidget widget)
		{
			return widget.cachedTransform.localScale.x;
		}

		public static float GetHeight(this UIWidget widget)
		{
			return widget.cachedTransform.localScale.y;
		}

		public static void SetSize(this UIWidget widget, float width, float height)
		{
			Transform t = widget.cachedTransform;
			t.localScale = new Vector3(width, height, t.localScale.z);
		}

		public static void SetWidth(this UIWidget widget, float width)
		{
			SetSize(widget, width, GetHeight(widget));
		}

		public static void SetHeight(this UIWidget widget, float height)
		{
			SetSize(widget, GetWidth(widget), height);
		}

		public static void ResizeToSpriteSize(this UISprite sprite)
		{
			ResizeToSpriteSize(sprite, 1f);
		}

		public static void ResizeToSpriteSize(this UISprite sprite, float scale)
		{
			sprite.MakePixelPerfect();
			Vector3 size = sprite.cachedTransform.localScale;
			sprite.cachedTransform.localScale = new Vector3(size.x * scale, size.y * scale, size.z);
		}

		public static void FixSpriteBleedingByMakingWidthSmallerOnOnePixel(UISprite sprite)
		{
			SetWidth(sprite, GetWidth(sprite) - PixelsToLocal());
		}

		public static void SetupTierIcon(UISprite icon, int tier)
		{
			icon.spriteName = "Tier" + tier;
			ResizeToSpriteSize(icon);
		}

		public static void SetTexture(UITexture texture, string resourcePath)
		{
			texture.mainTexture = Resources.Load(resourcePath, typeof(Texture2D)) as Texture;
		}

		public static void SetTextureAndResize(UITexture texture, Texture image, float scale)
		{
			texture.mainTexture = image;
			if (image != null)
			{
				SetSize(texture, image.width * scale, image.height * scale);
			}
		}

		public static NUIChangeShader Apply(this UIWidget widget, Material material)
		{
			return NUIChangeShader.Apply(widget, material);
		}

		#endregion

		#region Labels (a label's scale is its font size)

		public static void SetFontSize(UILabel label, float size)
		{
			label.cachedTransform.localScale = new Vector3(size, size, 1f);
		}

		public static float GetFontSize(UILabel label)
		{
			return label.cachedTransform.localScale.y;
		}

		public static Vector2 GetTextSize(this UILabel label)
		{
			Vector2 relative = label.relativeSize;
			Vector3 scale = label.cachedTransform.localScale;
			return new Vector2(relative.x * scale.x, relative.y * scale.y);
		}

		public static void SetMaterial(UILabel label, Material material)
		{
			UILabelCustom custom = label as UILabelCustom;
			if (custom != null)
			{
				custom.overrideMaterial = material;
			}
		}

		#endregion

		#region Texts

		/// colour as NGUI's inline colour code "[rrggbb]"
		public static string ToNGUIString(this Color color)
		{
			Color32 c = color;
			return string.Format("[{0:x2}{1:x2}{2:x2}]", c.r, c.g, c.b);
		}

		public static string FormatCurrencyString(int amount, string currency)
		{
			return FormatCurrencyString(amount, currency, false);
		}

		/// currency ("soft", "hard", "rp") amount with its colour and symbol; thousands separated on demand
		public static string FormatCurrencyString(int amount, string currency, bool separateThousands)
		{
			switch (currency)
			{
				case "soft":
					return FormatScCurrencyString(amount, separateThousands);
				case "hard":
					return FormatHcCurrencyString(amount, separateThousands);
				case "rp":
					return FormatRpCurrencyString(amount, separateThousands);
				default:
					return FormatAmount(amount, separateThousands);
			}
		}

		public static string FormatScCurrencyString(int amount)
		{
			return FormatScCurrencyString(amount, false);
		}

		public static string FormatScCurrencyString(int amount, bool separateThousands)
		{
			return ToNGUIString(ScColor) + ScSymbol + FormatAmount(amount, separateThousands);
		}

		public static string FormatHcCurrencyString(int amount)
		{
			return FormatHcCurrencyString(amount, false);
		}

		public static string FormatHcCurrencyString(int amount, bool separateThousands)
		{
			return ToNGUIString(HcColor) + HcSymbol + FormatAmount(amount, separateThousands);
		}

		public static string FormatRpCurrencyString(int amount)
		{
			return FormatRpCurrencyString(amount, false);
		}

		public static string FormatRpCurrencyString(int amount, bool separateThousands)
		{
			return ToNGUIString(RpColor) + RpSymbol + FormatAmount(amount, separateThousands);
		}

		private static string FormatAmount(int amount, bool separateThousands)
		{
			return amount.ToString(separateThousands ? "#,##0" : "0", CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
