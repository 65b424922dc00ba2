/*
 * Shows one boss as a plate in the story carousel: portrait, localized name, tier icon, a city
 * strip tinted by tier, and an optional "neutralized" stamp with a grayscale portrait. Init fills
 * the plate and sizes it for a wide or a narrow boss, then fades it in. Show and Hide reuse a
 * single alpha animation, and width reports the scaled size the carousel uses for layout.
 */
using UnityEngine;
using FastGUIExcludedDynamic;

public class StoryBossPlate : NUIElement {
    UISprite _back;
    UITexture _image;
    UITexture _cityBG;
    Transform _infoBlock;
    UILabel _label;
    UISprite _tierIcon;
    UILabel _neutralizedLabel;

    UIAnimationAlphaPanel _alphaAnim;

    public static StoryBossPlate Create()
    {
        return Create<StoryBossPlate>();
    }

    public float width
    {
        // The width is read after SetScale and Init, because it multiplies the back sprite width
        // set in Init by the current x scale. For example, a narrow plate at scale 1.2 reports 435
        // × 1.2 = 522.
        get { return UIUtil.GetWidth(_back) * cachedTransform.localScale.x; }
    }

    public BossData boss { get; private set; }

    void Awake()
    {
        GetComponent(ref _back, "Back");
        GetComponent(ref _image, "BossImage");
        GetComponent(ref _cityBG, "CityBG");
        GetComponent(ref _neutralizedLabel, "Neutralized");

        GetComponent(ref _infoBlock, "Info");
        Util.GetComponent(_infoBlock, ref _label, "Label");
        Util.GetComponent(_infoBlock, ref _tierIcon, "TierIcon");

        // destroyOnFinish is false so this one component survives each fade and can be replayed by
        // every later Show or Hide.
        _alphaAnim = gameObject.AddComponent<UIAnimationAlphaPanel>();
        _alphaAnim.destroyOnFinish = false;
    }

    public void Init(BossData boss, bool neutralized, bool afterMission)
    {
        this.boss = boss;

        _label.text = Zenmetor.Localization.Strings.GetString(boss.name);
        UIUtil.SetupTierIcon(_tierIcon, boss.tier);

        UIUtil.SetTexture(_image, "Bosses/" + boss.image);
        // If the boss image fails to load, a stock portrait is chosen by plate shape.
        if (_image.mainTexture == null) {
            UIUtil.SetTexture(_image, "Bosses/" + (boss.isWide ? "2-5" : "2-4"));
        }

        _image.shader = neutralized ?
            Singleton.nui.effectsManager.coloredGrayScaleShader :
            Singleton.nui.effectsManager.coloredShader;

        _neutralizedLabel.gameObject.SetActive(neutralized);
        _neutralizedLabel.text = Zenmetor.Localization.Strings.GetString("NEUTRALIZED");

        _cityBG.color = Singleton.nui.colors.GetTierColor(boss.tier);

        bool isWide = boss.isWide;
        // Every size below comes in a wide/narrow pair, and each pair has to change together so
        // the label, info block and city strip stay inside the back sprite.
        UIUtil.SetWidth(_back, isWide ? 592 : 435);
        _label.lineWidth = isWide ? 395 : 267;
        Util.SetLocalX(_infoBlock, isWide ? -235 : -162);
        UIUtil.SetWidth(_cityBG, isWide ? 500 : 343);
        _cityBG.uvRect = new Rect(0, 0.15f, isWide ? 1 : 0.66f, 0.85f);

        Show();

        // When afterMission is true, every plate is reset to the colored shader with the stamp
        // hidden, whatever neutralized was. The grayscale look then comes only from a later
        // PlayNeutralizedAnimation.
        if (afterMission) {
            _image.shader = Singleton.nui.effectsManager.coloredShader;
            _neutralizedLabel.gameObject.SetActive(false);
        }
    }

    public void SetScale(float scale)
    {
        Util.SetScale(cachedTransform, scale, scale, scale);
    }

    public void Show()
    {
        _alphaAnim.from = 0;
        _alphaAnim.to = 1;
        // The callback is cleared so that a Hide callback still pending on the shared animation
        // will not fire once the plate is shown again.
        _alphaAnim.onFinish = null;
        _alphaAnim.duration = 0.3f;
        _alphaAnim.delayAfterStart = 0;
        _alphaAnim.Play();
    }

    public void PlayNeutralizedAnimation()
    {
        _image.shader = Singleton.nui.effectsManager.coloredGrayScaleShader;
        _neutralizedLabel.gameObject.SetActive(true);
        // A new typing component is added on each call rather than reused.
        var anim = _neutralizedLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, 1, Interpolators.EasingType.Linear);
        anim.Play();
    }

    public void Hide()
    {
        Hide(0, null);
    }

    /// <summary>
    /// All settings are overwritten on the shared animation, so a later Show or Hide replaces this
    /// fade. The onHidden callback runs only if this fade is the one that finishes.
    /// </summary>
    public void Hide(float delay, System.Action onHidden)
    {
        _alphaAnim.from = 1;
        _alphaAnim.to = 0;
        _alphaAnim.duration = 0.3f;
        _alphaAnim.onFinish = onHidden;
        _alphaAnim.delayAfterStart = delay;
        _alphaAnim.Play();
    }
}
