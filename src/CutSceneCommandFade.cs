/*
 * A cut-scene step that starts a fade-in, waits while the fader is fading, then starts a fade-out
 * and ends.
 */
using UnityEngine;

public sealed class CutSceneCommandFade:CutSceneCommand
{
  public float fadeInTime = 0.05f, fadeOutTime = 0.6f;

  public override void Begin()
  {
    Singleton.nui.fader.FadeIn(fadeInTime);

    base.Begin();
  }

  public override bool Next()
  {
    // The fade-out is only started, not awaited, once the fade-in finishes.
    if (!Singleton.nui.fader.IsFading())
    {
      Singleton.nui.fader.FadeOut(fadeOutTime);
      return false;
    }
    return true;
  }
}
