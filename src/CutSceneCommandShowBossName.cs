/*
 * Sets the localized boss name on the HUD and starts its fade, passing hide as true when Name is
 * empty, in which case the text is left unchanged; ends after one call.
 */
using Zenmetor.Localization;
using UnityEngine;

public sealed class CutSceneCommandShowBossName : CutSceneCommand
{
  [Localize]
  public string Name;
  public float FadeTime = 1f;

  public override bool Next()
  {
    bool hide = string.IsNullOrEmpty(Name);
    if (!hide)
    {
      Singleton.nui.hud.SetBossName(Strings.GetString(Name));
    }
    Singleton.nui.hud.FadeBossName(hide, FadeTime);
    return false;
  }
}
