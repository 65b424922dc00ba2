/*
 * Draws the bar that links two plates. Reposition stretches, places and rotates it between the
 * plates from their positions, widths and scales. UpdateState switches to the full material when
 * either end plate is Upgraded, and plays the fill animation unless the call comes from Init. When
 * advanced UI animations are enabled, Update fires a fast runner pulse as a time-based sweep
 * passes the bar's x position.
 */
using UnityEngine;

public class UpgradeTreeBranch : NUIElement
{
    private UITexture _branch;
    private UISprite _runner;
    private UpgradeTreeNodePlate _nodeFrom;
    private UpgradeTreeNodePlate _nodeTo;
    public Material branchFullMaterial;
    public Material branchEmptyMaterial;

    private Transform _from;
    private Transform _to;
    private UIAnimation _branchFill;
    private UIAnimation _branchBlink;
    private UIAnimation _branchBlink2;

    private bool _filled;
    private bool _fxPlayed;
    private float _scale;
    private bool _runnerAnimationEnabled;
    private UIAnimationList _runnerFast = new UIAnimationList(2);
    private UIAnimationList _runnerSlow = new UIAnimationList(2);

    /// <summary>
    /// _filled starts false, so Init gives an already-filled bar the full material without
    /// animation and leaves an empty bar's material untouched.
    /// </summary>
    public void Init(UpgradeTreeNodePlate from_, UpgradeTreeNodePlate to_)
    {
        _nodeFrom = from_;
        _nodeTo = to_;
        _from = from_.transform;
        _to = to_.transform;
        UpdateState(true);

        _runnerAnimationEnabled = Singleton.quality.AdvancedUIAnimations;
    }

    private void Awake()
    {
        GetComponent<UITexture>(ref _branch, "Branch");
        GetComponent<UISprite>(ref _runner, "Runner");
        _branchFill = UIAnimationUtil.GetUIAnimationsById(_branch, "fill");
        _branchBlink = UIAnimationUtil.GetUIAnimationsById(_branch, "blink");
        _branchBlink2 = UIAnimationUtil.GetUIAnimationsById(_branch, "blink2");

        UIAnimationUtil.GetAllUIAnimationsById(_runner, "fast",
            a => _runnerFast.Add(a));

        UIAnimationUtil.GetAllUIAnimationsById(_runner, "slow",
            a => _runnerSlow.Add(a));
    }

    public void Reposition()
    {
        // Length is the centre distance minus half the plate widths, plus 8 per unit of scale at
        // each end: centres 300 apart, widths 200 and scales 1 give 116, an x scale of about 1.93.
        // The runner is counter-scaled, and its durations are scaled by length.
        float diff = ((_nodeFrom.width + _nodeTo.width) / 2);
        float scale = Vector3.Distance(_from.localPosition, _to.localPosition) - diff + 8 * (_nodeFrom.scale + _nodeTo.scale);
        
        _scale = scale / 60f;
        cachedTransform.localScale = new Vector3(_scale, 1f);
        Util.SetScaleX(_runner.cachedTransform, 32 / _scale );

        _runnerFast.ForEach(a => a.duration = 0.3f * _scale);
        _runnerSlow.ForEach(a => a.duration = 0.5f * _scale);

        // The bar sits along the from-to direction: (200 + 116) / 2 - 8 = 150, the midpoint of the
        // 300-unit example.
        transform.localPosition = _from.localPosition +
                                  (_to.localPosition - _from.localPosition).normalized * ((_nodeFrom.width + scale) / 2 - _nodeFrom.scale * 8);

        Util.SetLocalZ(transform, 0);

        // Despite the names, xDiff holds the y difference, so Atan2(dy, dx) gives the bar's angle
        // from +x.
        float xDiff = _to.localPosition.y - _from.localPosition.y;
        float yDiff = _to.localPosition.x - _from.localPosition.x;
        float rotation = Mathf.Atan2(xDiff, yDiff) * 57.29578f; // Mathf.Rad2Deg
        base.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));
    }

    public void UpdateState()
    {
        UpdateState(false);
    }

    private void UpdateState(bool fromInit)
    {
        bool filled = _nodeFrom.state == UpgradeTreeNodePlate.State.Upgraded || _nodeTo.state == UpgradeTreeNodePlate.State.Upgraded;

        if (_filled != filled)
        {
            _branch.material = filled ? branchFullMaterial : branchEmptyMaterial;
            _filled = filled;

            if (_filled && !fromInit)
            {
                PlayFillAnimation(0f);
            }
        }
    }

    public void PlayFillAnimation(float delay)
    {
        _branchFill.Play();
        _branchBlink.Play();

        _branchFill.onFinish = () =>
        {
            _branchBlink.Stop();
            _branchBlink2.Play();
            _runnerSlow.Play();
        };

        Zenmetor.SoundManager.ISoundEffect sfx = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_node_lightsup");
        if(sfx != null)
        {
            sfx.Play();
            sfx.Dispose();
        }
    }

    private void Update()
    {
        if (!_runnerAnimationEnabled)
        {
            return;
        }

        // The sweep crosses 0..1000 about every 3.3 s and rearms while it is behind the bar. On
        // the first frame past the bar it fires the fast runner, unless the fill or slow runner
        // plays. A bar at x 600 fires 2 s into each cycle.
        float pos = cachedTransform.localPosition.x % 1000.0f;
        float vel = (Time.time * 300.0f) % 1000.0f;

        if (vel < pos)
        {
            _fxPlayed = false;
        }
        else if (vel > pos && !_fxPlayed)
        {
            _fxPlayed = true;
            if (!_branchFill.isPlaying && !_runnerSlow.IsPlaying())
            {
                _runnerFast.Play();
            }
        }
    }
}
