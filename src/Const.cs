using System.Collections.Generic;
using UnityEngine;

// The game's constants: layers and the layer masks made of them, file names, resource folders, object names,
// the frame rates that decide the effects' quality, the locales of the interface.
public class Const : MonoBehaviour
{
	// Unity's own layers
	public const int LayerDefault = 0;
	public const int LayerTransparentFX = 1;

	// the game's layers
	public const int LayerGui = 8;
	public const int LayerGui3d = 9;
	public const int LayerHitable = 10;
	public const int LayerSubHitable = 11;
	public const int LayerRagdoll = 12;
	private const int LayerCover = 13;
	public const int LayerAntiProjectile = 14;
	public const int LayerDecal = 15;
	public const int LayerEyeCandy = 16;

	// characters' bodies and their parts
	public const int MaskAllHitable = 1 << LayerHitable | 1 << LayerSubHitable;
	// the covers
	public const int MaskCover = 1 << LayerCover;
	// what blocks the way and the sight: the level, the covers, the projectile shields
	public const int MaskObstacles = 1 << LayerDefault | MaskCover | 1 << LayerAntiProjectile;
	// an enemy's projectile hits obstacles and bodies; the player's also hits the parts of bodies
	public const int MaskHitByProjectile = MaskObstacles | 1 << LayerHitable;
	public const int MaskHitByPlayerProjectile = MaskObstacles | MaskAllHitable;

	public const string SaveFileName = "save.xml";
	public const string SettingsFileName = "settings.xml";

	// frame rates below which the effects are lowered, and above which they are raised again
	public const int MinEffectsFPS = 15;
	public const int LiteEffectsFPS = 20;
	public const int FullEffectsFPS = 25;

	public static readonly List<string> supportedLocales = new List<string> { "en" };

	public static class ResourceFolder
	{
		public const string Items = "Items/";
	}

	public static class Names
	{
		public const string LampGlowPos = "LampGlowPos";
	}
}
