/*
 * Swaps the main textures of scene materials for copies loaded from the CopiedTextures resources
 * folder. A lazily built name map lists the textures that may be replaced; its values start null
 * and are filled as each copy loads, so the replace, load and lookup methods share one cache. The
 * replace and lookup methods rebuild the map whenever it is null, and Clear drops it along with
 * every loaded texture.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class TexturesReplacer
{
	/// <summary>
	/// Compared by underlying value, so Low &lt; Medium &lt; High &lt; Ultra; reordering the
	/// members changes which batches load.
	/// </summary>
	public enum CustomTextureQuality
	{
		Low,
		Medium,
		High,
		Ultra,
	}

	public const string TexturesFolder = "CopiedTextures";

	struct TextureImporterBatch
	{
		public CustomTextureQuality MinimalQuality;
		public string[] Textures;
	}

	static readonly TextureImporterBatch[] Batches =
	{
		new TextureImporterBatch
		{
			MinimalQuality = CustomTextureQuality.Medium,
			Textures = new string[]
			{
				"Assets/3D/Objects/Skies/Textures/CHT_night.png",
				"Assets/3D/Objects/Skies/Textures/DH_midday.png",
				"Assets/3D/Objects/Skies/Textures/Dusk1.png",
				"Assets/3D/Objects/Skies/Textures/Dusk2.png",
				"Assets/3D/Objects/Skies/Textures/Dusk3.png",
			},
		},
		new TextureImporterBatch
		{
			MinimalQuality = CustomTextureQuality.High,
			Textures = new string[]
			{
				"Assets/Sprite Atlases/GUICityMap.png",
				"Assets/Sprite Atlases/GUICityMap2.png",
				"Assets/Sprite Atlases/GUICityMap3.png",
				"Assets/Sprite Atlases/GUICityMap4.png",
				"Assets/Sprite Atlases/GUICommon.png",
				"Assets/Sprite Atlases/GUICommon2.png",
				"Assets/Sprite Atlases/GUIHud.png",
				"Assets/Sprite Atlases/GUIHud2.png",
				"Assets/Sprite Atlases/GUIHud3.png",
				"Assets/Sprite Atlases/GUIHud4.png",
				"Assets/Sprite Atlases/GUIHudAdditive.png",
				"Assets/Sprite Atlases/GUILocations.png",
				"Assets/Sprite Atlases/GUIProgressBar.png",
				"Assets/Sprite Atlases/HealthBar.png",
				"Assets/Sprite Atlases/PlayerHealthBar.png",
				"Assets/Sprite Atlases/ProgressBar.png",
				"Assets/Ui/CityMap/map_left.png",
				"Assets/Ui/CityMap/map_top_right.png",
				"Assets/Ui/CityMap/map_down_right.png",
				"Assets/Ui/CityMap/LightSpot.png",
			},
		},
		new TextureImporterBatch
		{
			MinimalQuality = CustomTextureQuality.Medium,
			Textures = new string[]
			{
				"Assets/Ui/Common/zombies_back.png",
			},
		},
	};

	private static Dictionary<string, Texture2D> textureMap = null;

	private static void InitTextureMap()
	{
		textureMap = new Dictionary<string, Texture2D>();

		foreach (var batch in Batches)
		{
			// Fixed threshold: Low and Medium batches are registered, so the first and third
			// batches count here and the High batch never does.
			if (batch.MinimalQuality > CustomTextureQuality.Medium)
				continue;

			foreach (var textureFile in batch.Textures)
			{
				// Keys are bare file names, so ".../Skies/Textures/Dusk1.png" becomes "Dusk1";
				// equal names from different folders collapse into one entry.
				var textureName = Path.GetFileNameWithoutExtension(textureFile);
				// Null marks a registered texture that has not been loaded yet.
				textureMap[textureName] = null;
			}
		}
	}

	public static void Clear()
	{
		textureMap = null;
	}

	public static void ReplaceTexturesAccordingToQuality()
	{
		if (textureMap == null)
			InitTextureMap();

		var replaced = new HashSet<Material>();

		foreach (var obj in Object.FindSceneObjectsOfType(typeof(Renderer)))
		{
			var renderer = obj as Renderer;

			// Shared materials are edited in place, so the swap shows on every renderer that uses
			// them; the set makes sure each material is handled only once.
			foreach (var mat in renderer.sharedMaterials)
			{
				if (mat == null)
					continue;

				if (!replaced.Add(mat))
					continue;

				var texture = mat.mainTexture;
				if (texture == null)
					continue;

				var replacingTexture = LoadReplacingTexture(texture.name);
				if (!replacingTexture)
					continue;

				mat.mainTexture = replacingTexture;
				Debug.Log("Replacing texture: " + replacingTexture);
			}
		}
	}

	private static Texture2D LoadReplacingTexture(string textureName)
	{
		if (textureMap == null)
			InitTextureMap();

		Texture2D texture;

		if (!textureMap.TryGetValue(textureName, out texture))
			return null;

		if (texture == null)
		{
			// Same folder as TexturesFolder.
			var asset = Resources.Load("CopiedTextures/" + textureName);
			if (!asset)
			{
				// A missing copy is unregistered, so later calls return null without trying to
				// load it again until Clear.
				textureMap.Remove(textureName);
				return null;
			}

			texture = asset as Texture2D;
			// A non-texture asset leaves the entry null, so the load is retried on the next
			// request.
			if (!texture)
				return null;

			textureMap[textureName] = texture;
		}

		return texture;
	}

	public static Texture2D GetTexture(string name)
	{
		if (textureMap == null)
			InitTextureMap();

		if (textureMap.ContainsKey(name) && textureMap[name] != null)
			Debug.LogWarning(string.Format("replaced: {0} -> {1}", name, textureMap[name]));

		Texture2D texture;
		// Unregistered names load straight from Resources under their own name.
		if (!textureMap.TryGetValue(name, out texture))
			return Resources.Load(name) as Texture2D;

		if (texture != null)
			return texture;

		texture = LoadReplacingTexture(name);
		// If the copy cannot load, falls back to the asset under the plain name.
		return texture ? texture : Resources.Load(name) as Texture2D;
	}
}
