/*
 * Plate for a breakthrough (chance) node. Its look comes from the settings' bt* colors and the two
 * lock materials. PlayUpgradeFail and PlayUpgradeComplete each gather lock animations into _anims
 * and start a looping sound. While _anims plays, Update blocks the home overlay back button and
 * the app back key every frame. The callback on the longest animation clears the group, redraws
 * the plate, sets flags and lifts the block. The loop sound is released when the fail or complete
 * sequence finishes, and on deactivate and destroy.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;
using System.Collections.Generic;
using Zenmetor.SoundManager;

public class UpgradeTreeNodePlateBreakthrough : UpgradeTreeNodePlate 
{
    public Material lockEmpty;
    public Material lockFull;

    private UITexture _lock;
    private UITexture _lockFx;
    private UISprite _blob;

    /// <summary>
    /// Shared group for the fail and complete sequences; each sequence stops and clears it first.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(8);

    private UIPanel _flyDeltaPanel;
    private UILabelCustom _flyDeltaLabel;
    private UIAnimationList _flyDeltaAnimations;

    UIAnimationShaderBTFill _lockFailAnim;

    public UpgradeTreeNodePlateBreakthrough()
    {
    }

    public static UpgradeTreeNodePlateBreakthrough Create()
    {
        return NUIElement.Create<UpgradeTreeNodePlateBreakthrough>();
    }

    protected override void Awake()
    {
        // This class fetches its own children before base.Awake runs.
        GetComponent(ref _lock, "Lock");
        GetComponent(ref _lockFx, "LockFx");
        GetComponent(ref _blob, "Blob");
        GetComponent(ref _flyDeltaLabel, "Label");
        _flyDeltaAnimations = new UIAnimationList(2);
        _flyDeltaAnimations.AddRange(_flyDeltaLabel.GetComponents<UIAnimation>());
        // The as-cast gives null if the "fail" animation is not a UIAnimationShaderBTFill.
        _lockFailAnim = _lock.GetUIAnimationsById("fail") as UIAnimationShaderBTFill;
        base.Awake();
    }

    protected void OnDestroy()
    {
        if (_iLoopSoundInstance != null)
            _iLoopSoundInstance.Dispose();
    }

    public override void Init(UpgradeTreeData.NodeData node_, string weapon, UpgradeNodesSettings settings)
    {
        base.Init(node_, weapon, settings);
        // The fly-delta label starts empty and hidden on every Init.
        _flyDeltaLabel.text = string.Empty;
        _flyDeltaLabel.gameObject.SetActive(false);
    }

    protected override void UpdateVisual()
    {
        // Upgraded gets the upgraded colors, the full lock material and a visible lock effect.
        // Available gets the locked back color with a visible outline. Locked and Upgrading hide
        // the outline.
        var upgraded = state == State.Upgraded;
        var available = state == State.Available;
        _back.color = upgraded ? _settings.btUpgradedColor : _settings.btLockedColor;
        _outline.color = upgraded ? _settings.btUpgradedOutlineColor : _settings.btAvailableOutlineColor;
        _outline.alpha = upgraded || available ? 1 : 0;
        _lock.material = upgraded ? lockFull : lockEmpty;
        _lockFx.alpha = upgraded ? 1 : 0;
        base.UpdateVisual();
    }

    public override bool IsBreakthroughNode()
    {
        return true;
    }
    public override string GetDescription()
    {
        return Strings.GetString("Breakthrough Node");
    }

    ISoundEffectInstance _iLoopSoundInstance;

    public override void PlayUpgradeFail()
    {
        _anims.StopAndClear();

        // Durations and thresholds are paired by index, so a longer fill ends at a lower
        // threshold.
        float[] durations = { 0.565f, 0.845f, 1.125f, 1.405f, 1.685f };
        float[] thresholdsTos = { 0.75f, 0.56f, 0.35f, 0.16f, 0.03f };

        // The int overload of Random.Range excludes the maximum, giving an index from 0 to 4. For
        // example, index 2 gives duration 1.125 and thresholdTo 0.35.
        var rnd = UnityEngine.Random.Range(0, durations.Length);

        _lockFailAnim.duration = durations[rnd];
        _lockFailAnim.thresholdTo = thresholdsTos[rnd];
        _anims.Add(_lockFailAnim);
        // For index 2: 1.125 × 0.75 + 0.5 = 1.34375 s before the failure flash.
        var shakeDelay = durations[rnd] * 0.75f + 0.5f;

        _lock.GetAllUIAnimationsById ("blink", (a) => {_anims.Add(a);});

        // These two tweens toward the upgraded colors are not added to _anims, so they do not
        // count when choosing the longest animation.
        _outline.gameObject.AddComponent<UIAnimationColor>().Setup(_settings.btAvailableOutlineColor, _settings.btUpgradedOutlineColor, 0f, 0.5f, Interpolators.EasingType.Linear).Play();
        _back.gameObject.AddComponent<UIAnimationColor>().Setup(_settings.btLockedColor, _settings.btUpgradedColor, 0f, 0.5f, Interpolators.EasingType.Linear).Play();

        var animOutline = _outline.gameObject.AddComponent<UIAnimationColor>()
            .Setup(_settings.btUpgradedOutlineColor, _settings.btFailedColor, 0f, 0.1f, Interpolators.EasingType.Linear);
        animOutline.delayBeforeStart = shakeDelay;
        // When the flash ends, this marks the failure, tints and plays the blob, replaces the loop
        // sound with the one-shot failure sound, and releases the effect handle.
        animOutline.onFinish = () => 
            {
                justFailed = true;
                _blob.color = _settings.btFailedColor;
                UIAnimationUtil.PlayAllUIAnimations(_blob);
                
                if (_iLoopSoundInstance != null)
                {
                    _iLoopSoundInstance.Stop();
                    _iLoopSoundInstance.Dispose();
                    _iLoopSoundInstance = null;
                }
                const string upgradeSoundFail = "upgrade_break_failure";
                using (var break_failure = SoundManager.Instance.GetEffect(upgradeSoundFail))
                {
                    if (break_failure != null)
                    {
                        break_failure.Play();
                    }
                }


            };
        var animBack = _back.gameObject.AddComponent<UIAnimationColor>()
            .Setup(_settings.btUpgradedColor, _settings.btFailedColor, 0f, 0.1f, Interpolators.EasingType.Linear);

        animBack.delayBeforeStart = shakeDelay;
        _anims.Add(animOutline);
        _anims.Add(animBack);
        // This runs after the last grouped animation, restores the plate to its real state and
        // lifts the back-key block set in Update.
        _anims.GetLongest().onFinish = () =>
        {
            _anims.StopAndClear();
            stateChanged = true;
            UpdateVisual();
            HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (homeOverlay != null)
            {
                homeOverlay.BackButtonDisabled(false);
            }

            App.DisableBackKey(false);
        };

        _anims.Play();

        using (var effect = SoundManager.Instance.GetEffect("upgrade_break_loop"))
        {
            // The using block disposes only the effect handle; the spawned instance is kept in a
            // field until a finish callback, OnDeactivate or OnDestroy stops it.
            _iLoopSoundInstance = effect.SpawnInstance();
            _iLoopSoundInstance.Play();
        }
    }

    protected override void OnStateChanged(bool fromInit)
    {
        if(state == State.Available)
        {
            PlayBecomeAvailable ();
        }
        else if(state == State.Upgraded)
        {
            // At runtime the completion always plays. On Init it plays only if it has not been
            // marked as played.
            if(!fromInit || ShouldPlayComplete ())
            {
                PlayUpgradeComplete ();
            }
        }
    }

    private void PlayUpgradeComplete ()
    {
        _anims.StopAndClear();
        UIAnimationUtil.PlayAllUIAnimations(_lockFx);
        _lock.GetAllUIAnimationsById ("complete", (a) => { _anims.Add(a);});
        _lock.GetAllUIAnimationsById ("blink", (a) => {_anims.Add(a);});

        _outline.gameObject.AddComponent<UIAnimationColor>().Setup(_settings.btAvailableOutlineColor, _settings.btUpgradedOutlineColor, 0f, 0.5f, Interpolators.EasingType.Linear).Play();
        _back.gameObject.AddComponent<UIAnimationColor>().Setup(_settings.btLockedColor, _settings.btUpgradedColor, 0f, 0.5f, Interpolators.EasingType.Linear).Play();

        _anims.GetLongest().onFinish = () =>
        {
            _blob.color = _settings.btUpgradedColor;
            UIAnimationUtil.PlayAllUIAnimations(_blob);
            _anims.StopAndClear();
            stateChanged = true;
            UpdateVisual();
            justCompleted = true;
            if (_iLoopSoundInstance != null)
            {
                _iLoopSoundInstance.Stop();
                _iLoopSoundInstance.Dispose();
                _iLoopSoundInstance = null;
            }
         
            InfoPopup popup = InfoPopup.Open();
            // The reward text is fixed at +2 HP and does not depend on the node.
            popup.Init(Strings.GetString("Hooray!"), Strings.GetStringFormat("You've been awarded +{0} HP.", 2f));
            popup.closeButtonEnabled = true;
            popup.AddButton(Strings.GetString("OK"), UIMainButton.Style.Positive, null);

            using (var break_success = SoundManager.Instance.GetEffect("upgrade_break_success"))
            {
                if (break_success != null)
                {
                    break_success.Play();
                }
            }

            HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (homeOverlay != null)
            {
                homeOverlay.BackButtonDisabled(false);
            }

            App.DisableBackKey(false);
        };

        _anims.Play();

        if (_upgrade != null)
        {
            // Marked as played when the animation starts, not when it ends, so a plate rebuilt
            // mid-animation will not replay it.
            _upgrade.completePlayed = true;
        }

        using (var effect = SoundManager.Instance.GetEffect("upgrade_break_loop"))
        {
            _iLoopSoundInstance = effect.SpawnInstance();
            _iLoopSoundInstance.Play();
        }
    }

    void Update()
    {
        // Repeated every frame while the group plays; the finish callbacks re-enable the back
        // controls once.
        if (_anims.IsPlaying())
        {
            HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (homeOverlay != null)
            {
                homeOverlay.BackButtonDisabled(true);
            }

            App.DisableBackKey(true);
        }
    }

    public void PlayBecomeAvailable ()
    {
        // The outline animation redraws the plate when it ends.
        var anim = UIAnimationUtil.GetUIAnimationsById(_outline, "available");
        anim.onFinish = () => UpdateVisual();
        anim.Play();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        if (_iLoopSoundInstance != null)
        {
            _iLoopSoundInstance.Stop();
            _iLoopSoundInstance.Dispose();
            _iLoopSoundInstance = null;
        }
    }

}
