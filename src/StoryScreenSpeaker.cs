/*
 * Drives one dialog speaker panel on the story screen: its name comes from Tutorial, and it fades
 * in and out, types out text, and widens or narrows its back sprite. Show, Hide and SetText share
 * the _shown flag and the reusable animation components created in Awake.
 */
using UnityEngine;

public class StoryScreenSpeaker : MonoBehaviour {
    UILabel _textLabel;
    UILabel _nameLabel;
    UISprite _icon;
    UISprite _back;

    public Tutorial.Speakers speaker; // set in inspector

    UIAnimationAlphaPanel _alphaAnim;
    UIAnimationTypingText _typingText;
    UIAnimationScaleAbsolute _backScaleAnim;
    /// <summary>
    /// _shown starts true so the first Hide(true) from StoryScreen.Init really deactivates the
    /// panel.
    /// </summary>
    bool _shown = true;

    void Awake()
    {
        Util.GetComponent(this, ref _textLabel, "Label");
        Util.GetComponent(this, ref _nameLabel, "SpeakerInfo/Label");
        Util.GetComponent(this, ref _icon, "Icon");
        Util.GetComponent(this, ref _back, "Back");

        _nameLabel.text = Tutorial.GetSpeakerName(speaker);

        _alphaAnim = gameObject.AddComponent<UIAnimationAlphaPanel>();
        _alphaAnim.destroyOnFinish = false;

        _typingText = _textLabel.gameObject.AddComponent<UIAnimationTypingText>();
        _typingText.destroyOnFinish = false;

        _backScaleAnim = _back.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        _backScaleAnim.destroyOnFinish = false;

        _textLabel.text = "a"; // label must have a non-empty text in order to make typing animation work properly
    }

    public void Show()
    {
        if (_shown) return;
        gameObject.SetActive(true);

        _alphaAnim.Stop();
        _alphaAnim.from = 0;
        _alphaAnim.to = 1;
        _alphaAnim.Play();
        _alphaAnim.duration = 0.5f;

        // _shown is set before SetText(null) because SetText calls Show. With the flag already
        // true, that inner Show returns at once instead of recursing.
        _shown = true;
        SetText(null);
    }

    public void Hide(bool fast)
    {
        if (!_shown) return;

        _alphaAnim.Stop();
        if (fast) {
            gameObject.SetActive(false);
        } else {
            _alphaAnim.from = 1;
            _alphaAnim.to = 0;
            _alphaAnim.duration = 0.5f;
            _alphaAnim.Play();
        }

        _shown = false;
    }

    public void SetText(string text)
    {
        Show();

        _backScaleAnim.Stop();
        bool fromEmpty = string.IsNullOrEmpty(_textLabel.text);
        bool toEmpty = string.IsNullOrEmpty(text);
        // The back sprite is resized only when the text goes between empty and non-empty. Empty
        // text shrinks it from 1050 to 450 wide, and new text on an empty label grows it from 450
        // to 1050. Height stays 500.
        if (fromEmpty != toEmpty) {
            _backScaleAnim.Setup(new Vector2(toEmpty ? 1050 : 450, 500), new Vector2(toEmpty ? 450 : 1050, 500), 0, 0.2f, Interpolators.EasingType.Linear).Play();
        }

        _typingText.Stop();
        _textLabel.text = text;
        _typingText.Setup(0, 0.3f, Interpolators.EasingType.Linear).Play();
    }
}
