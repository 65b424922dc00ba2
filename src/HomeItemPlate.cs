/*
 * Plays a staged appear effect on an item plate made of sprites, labels, an icon, a progress bar
 * and one or two buttons. Each call first stops and clears the animations from earlier calls,
 * which are held in one shared list, so repeated calls do not stack. Backgrounds fade and scale in
 * from the given delay. Labels then type out and distort in sequence: name and optional stat label
 * from delay+0.3, and the value from delay+0.5. The buttons also start at delay+0.3. When the
 * quality setting turns advanced UI animations off, the method returns and the widgets keep their
 * current look.
 */
using UnityEngine;

public class HomeItemPlate : MonoBehaviour
{
    #region public fields

    public UISprite back;
    public UISprite statsBack;
    public UILabel nameLabel;
    public UILabel statLabel;
    public UILabel statValueLabel;
    public UITexture icon;
    public UIMainButton button1;
    public UIMainButton button2;
    public UISprite progressBack;
    public UISprite progressFill;

    #endregion

    /// <summary>
    /// Collects every animation started by PlayAppearAnimation so StopAllAnimations can halt them
    /// as one group.
    /// </summary>
    UIAnimationList _anims = new UIAnimationList(16);

    public void StopAllAnimations()
    {
        _anims.StopAndClear();
    }

    public virtual void PlayAppearAnimation(float delay)
    {
        if (!Singleton.quality.AdvancedUIAnimations)
        {
            return;
        }

        StopAllAnimations();

        // A single alpha animation from 0.01 to 1 over 0.2 s drives all the widgets added below.
        var back = gameObject.AddComponent<UIAnimationAlpha>().
            Setup(0.01f, 1, delay, 0.2f, Interpolators.EasingType.Linear);
        back.animateChildren = false;
        back.multiplyOriginal = true;
        back.AddWidget(this.back);
        back.AddWidget(this.statsBack);
        back.AddWidget(this.icon);
        back.AddWidget(this.nameLabel);
        // statLabel, like button2 further down, is optional; the other widget fields are used
        // without a null check.
        if (this.statLabel != null)
        {
            back.AddWidget(this.statLabel);
        }
        back.AddWidget(this.statValueLabel);
        back.AddWidget(this.progressBack);
        back.AddWidget(this.progressFill);
        _anims.Add(back);

        // Both backgrounds grow from 0.001 to full size over 0.4 s, twice as long as the fade.
        _anims.Add(this.back.gameObject.AddComponent<UIAnimationScaleRelative>().
            Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(this.statsBack.gameObject.AddComponent<UIAnimationScaleRelative>().
            Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(
            this.nameLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
            

        // Each label's distortion starts 0.1 s after its typing effect, or 0.2 s after for the
        // value label. GetOrAddComponent reuses a distortion component left on the label by an
        // earlier call.
        _anims.Add(AnimationPresets.SetupPresetForText(
            this.nameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
                Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));

        if (this.statLabel != null)
        {
            _anims.Add(
                this.statLabel.gameObject.AddComponent<UIAnimationTypingText>().
                Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));

            _anims.Add(AnimationPresets.SetupPresetForText(
                this.statLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
                    Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
        }
            

        _anims.Add(
            this.statValueLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));


        _anims.Add(AnimationPresets.SetupPresetForText(
                this.statValueLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Play();

        // Button animations are not added to _anims, so StopAllAnimations does not stop them.
        button1.PlayAppearAnimation(delay + 0.3f);
        if (button2 != null)
        {
            button2.PlayAppearAnimation(delay + 0.3f);
        }
    }
}
