/*
 * Draws a character's floating overhead UI from one CharInfo object, which Awake creates and
 * parents under the character: a health bar, a status icon, status text and pop-up report labels.
 * Awake hides every part, and Update then turns each part on from its own timer. Damage events
 * restart the health countdown, while SetStatus and SetStatusText start fresh timers. Report
 * copies a hidden label template for each message and tracks the copies, so Remove can destroy
 * them with the CharInfo before the character goes away.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterStatus : CharacterComponent
{
    protected CharInfo   charInfo      { get; private set; }

    protected enum          ShowHealth  { Usual, Never, Always }
    protected CountdownTimer        statusTimer;
    protected CountdownTimer        statusTextTimer;
    protected float                 showHealthTime;
    protected ShowHealth            showHealth              = ShowHealth.Usual;
    protected bool                  rotateCharInfo          = true;
    private   List<GameObject>      _spawnedText = new List<GameObject>(4);

    public enum Status  { None, IsBoss }
    private Status charStatus;
    
    protected override void Awake()
    {
        base.Awake();

        LogTo("Char.Status");

        charInfo = CharInfo.Create();
        charInfo.gameObject.RemoveClonePostfix();
        charInfo.transform.SetParentAndReset(gameObject.transform);

        SetHealthBarColor();
        
        charInfo.healthBarParent.gameObject.SetActive(false);
        charInfo.statusText.gameObject.SetActive(false);
        charInfo.statusIcon.gameObject.SetActive(false);
        charInfo.basicText.gameObject.SetActive(false);
        charInfo.quickText.gameObject.SetActive(false);

        // Damage shows the bar, dying hides the whole CharInfo, and pre-destroy tears it down.
        _character.onDamage  += OnDamage;
        _character.onDying   += Hide;
        _character.onPreDestroy += Remove;
    }

    private void OnDamage(Character character, DamageInfo info)
    {
        // Only hits that actually removed health restart the three-second bar display.
        if (info.actualDamage > 0f)
        {
            showHealthTime = 3f;
        }
    }

    protected override void Update()
    {
        if (charInfo == null) { return; }

        showHealthTime -= Time.deltaTime;

        // Always and Never override the damage timer. In the usual mode the bar shows only while
        // the timer is positive, and never on an object carrying a Player.
        bool show =     showHealth == ShowHealth.Always ?                           true
                    :   showHealth == ShowHealth.Never ?                            false
                    :   showHealthTime > 0f && !GetComponent<Player>();

        if (show)
        {
            charInfo.healthBarParent.gameObject.SetActive(true);
            // For example, health 30 of 120 fills the bar to 0.25.
            charInfo.healthBar.progressValue = _character.health / _character.healthTotal;
            // magic
            float width_x = 50 / (Scene.MainCamera.fov / 45) / (Scene.MainCamera.WorldToScreenPoint(charInfo.transform.position) - Scene.MainCamera.WorldToScreenPoint(charInfo.transform.position + (Scene.MainCamera.transform.right))).magnitude;
            // The bar's width is the character's diameter.
            charInfo.healthBarParent.transform.localScale = new Vector3(_character.Radius() * 2f, width_x, 1f);
        }
        else
        {
            charInfo.healthBarParent.gameObject.SetActive(false);
            // Zeroing on every hidden frame stops the countdown from sinking below zero without
            // bound.
            showHealthTime = 0f;
        }

        bool show_status  = (statusTimer != null && statusTimer.IsRunning() && _character.IsAlive());

        if (show_status)
        {
            charInfo.statusIcon.gameObject.SetActive(true);
            float lerp = statusTimer.Progress();

            // Alpha fades in over the first tenth of the timer and out over the last tenth, so
            // progress 0.05 or 0.95 gives 0.5. Between those, it pulses with a 0.5-second cosine,
            // clamped so it stays at 1 for most of the cycle and dips to 0.2 at the half-period.
            charInfo.statusIcon.alpha = lerp < 0.1f ? lerp / 0.1f 
                                      : lerp > 0.9f ? (1f - lerp) / 0.1f
                                      : Mathf.Clamp01(1.2f + Mathf.Cos(Time.time % 0.5f / 0.5f * 2 * Mathf.PI)); 
        }
        else
        {
            charInfo.statusIcon.gameObject.SetActive(false);
        }

        bool show_text  = (statusTextTimer != null && statusTextTimer.IsRunning() && _character.IsAlive());

        charInfo.statusText.gameObject.SetActive(show_text);

        if (rotateCharInfo)
        {
            // The bar is re-placed each frame at 1.15 times the character's height and turned to
            // face the camera.
            charInfo.transform.localPosition = new Vector3(0, _character.Height() * 1.15f, 0);
            charInfo.transform.RotateToCamera();
        }

        base.Update();
    }

    private void Hide(Character character)
    {
        charInfo.gameObject.SetActive(false);
    }

    private void Remove(Character character)
    {
        // Teardown runs only while the Singleton exists. Once charInfo is null the component is
        // disabled, so Update stops touching it.
        if (Singleton.Exists())
        {
            if (charInfo != null)
            {
                charInfo.Remove();
                charInfo = null;

                enabled = false;

                // Report copies that are still alive are destroyed along with the CharInfo.
                foreach (var spawned_text in _spawnedText)
                {
                    Destroy(spawned_text);
                }

                _spawnedText.Clear();
            }
        }
    }

    public void SetStatus(Status status, float duration)
    {
        if (charInfo == null) { return; }

        charStatus = status;
        // The icon texture is loaded from Resources by the enum's name, for example "IsBoss", and
        // a missing asset leaves it null. Calling again replaces the timer, which restarts the
        // display.
        charInfo.statusIcon.mainTexture = Resources.Load(charStatus.ToString()) as Texture2D;
        statusTimer     = new CountdownTimer(duration);
    }

    public void SetStatusText(string text, float duration)
    {
        if (charInfo == null) { return; }

        charInfo.statusText.text = text;
        statusTextTimer = new CountdownTimer(duration);
    }

    public virtual void Report(string text)
    {
        // Unity's implicit bool test skips the call when CharInfo or the template is missing or
        // destroyed.
        if (charInfo && charInfo.basicText)
        {
            Report(charInfo.basicText.gameObject, text);
        }
    }

    public void ReportQuick(string text)
    {
        if (charInfo && charInfo.quickText)
        {
            Report(charInfo.quickText.gameObject, text);
        }   
    }

    private void Report(GameObject obj, string text)
    {
        // The template was deactivated in Awake, so the copy stays hidden until SetActive at the
        // end.
        var report   = Instantiate(obj) as GameObject;
        var report_label  = report.GetComponent<UILabel>();
        _spawnedText.Add(report);

        // Assigning parent directly keeps the world position. localPosition then matches the
        // template's own, shifted 0.3 down for players.
        report.transform.parent = obj.transform.parent;

        report.transform.localPosition = obj.transform.localPosition + (GetComponent<Player>() ? new Vector3(0f, -0.3f, 0f) : Vector3.zero);

        report_label.text  = text;

        // The MiniScript gets 3f and a final callback that destroys the copy and removes it from
        // _spawnedText, so Remove never meets it again.
        report.AddComponent<MiniScript>()
            .Charge(
            3f,
            null,
            null,
            null,
            popScript =>
            {
                Destroy(popScript.gameObject);
                _spawnedText.Remove(popScript.gameObject);
            });

        report.transform.RotateToCamera();
        report.SetActive(true);
    }

    protected void SetHealthBarColor()
    {
        // Enemy takes precedence over friend, and anything that is neither gets yellow.
        var color = _character.IsEnemy() ? new Color(0.92f, 0.1f, 0.1f)
                  : _character.IsFriend() ? new Color(0.2f, 0.75f, 1f)
                  : new Color(1f, 0.79f, 0.01f);

        charInfo.healthBar.bar.color = color;
    }
}
