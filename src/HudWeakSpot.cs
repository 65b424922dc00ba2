/*
 * A HUD marker that tracks a character's weak spot on screen. Awake moves it under the HUD, sets
 * its size and plays a bounce-in. Assigning targetCollider then finds the owning Character and
 * caches its Bot or Chicken form along with the current weak-spot hit count. Each LateUpdate
 * projects the collider center into HUD coordinates and, when the hit count rises, shows the hit
 * sprite for 0.125 s with a fresh bounce. The marker destroys itself once the target is gone or
 * dead.
 */
using UnityEngine;

public class HudWeakSpot : MonoBehaviour
{
    private GTCountdownTimer _weakSpotHighlightTimer = new GTCountdownTimer();
    private GTCountdownTimer _appearanceTimer = new GTCountdownTimer();

    private Collider _targetCollider;
    private Character _targetCharacter;
    private Bot _targetBot;
    private Chicken _targetChicken;
    private UISprite _masterUiSprite;
    private int _prevWeakSpotHits;
    private Vector3 _initialLocalScale;

    public Collider targetCollider
    {
        get { return _targetCollider; }
        set
        {
            _targetCollider = value;
            _targetCharacter = Util.FindComponentUpwards<Character>(targetCollider.gameObject);
            _targetBot = _targetCharacter as Bot;
            _targetChicken = _targetCharacter as Chicken;
            // Baseline hit count, so only hits after assignment trigger a highlight. Other
            // characters read 0.
            _prevWeakSpotHits = _targetBot ? _targetBot.GetWeakSpotHits() : _targetChicken ? _targetChicken.GetWeakSpotHits() : 0;
            // Green marks an informant bot; everything else is white.
            _masterUiSprite.color = (_targetBot != null && _targetBot.IsInformant())
                ? Color.green
                : Color.white;
        }
    }

    private void Awake()
    {
        _masterUiSprite = GetComponent<UISprite>();
        Util.SetParent(_masterUiSprite.transform, Singleton.nui.hud.transform);
        _masterUiSprite.transform.localScale = new Vector3(80.0f, 80.0f, 0.0f);
        // Saved after the fixed 80 by 80 scale is applied, so each hit can restart its bounce from
        // the same size.
        _initialLocalScale = transform.localScale;
        UIAnimationScaleRelative scale = gameObject.AddComponent<UIAnimationScaleRelative>();
        scale.Setup(3f, 1f, 0f, 0.5f, Interpolators.EasingType.BounceOut);
        scale.Play();
    }

    private void LateUpdate()
    {
        if (!targetCollider || !_targetCharacter || !_targetCharacter.IsAlive())
        {
            Destroy(gameObject);
            return;
        }

        Vector3 trackPoint = targetCollider.bounds.center;
        Vector2 viewPortPos = Scene.Camera.camera.WorldToViewportPoint(trackPoint);
        // Example: viewport point (0.75, 0.5) on a 1280-wide screen becomes local (320, 0), placed
        // at z -5.
        viewPortPos -= Vector2.one * 0.5f;
        _masterUiSprite.transform.localPosition = new Vector3(viewPortPos.x * UIUtil.ScreenWidth(), viewPortPos.y * UIUtil.ScreenHeight(), -5);

        // Characters that are neither kind keep the previous count and so never highlight.
        int weakSpotHits = _targetBot ? _targetBot.GetWeakSpotHits() : _targetChicken ? _targetChicken.GetWeakSpotHits() : _prevWeakSpotHits;
        if (_prevWeakSpotHits < weakSpotHits)
        {
            _prevWeakSpotHits = weakSpotHits;
            // Hits during an active highlight update the count but don't restart the effect.
            if (!_weakSpotHighlightTimer.IsRunning())
            {
                _masterUiSprite.spriteName = "WeakspotHit";
                _weakSpotHighlightTimer.Run(0.125f);

                // Restoring the scale first keeps a new relative bounce from compounding on one
                // still playing.
                transform.localScale = _initialLocalScale;
                UIAnimationScaleRelative scale = gameObject.AddComponent<UIAnimationScaleRelative>(); // relative to actual value
                scale.Setup(2f, 1f, 0f, 0.5f, Interpolators.EasingType.BounceOut);
                scale.Play();
            }
        }
        else if (!_weakSpotHighlightTimer.IsRunning())
        {
            _masterUiSprite.spriteName = "Weakspot";
        }
    }
}
