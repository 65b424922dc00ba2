/*
 * A button whose glow sprite, found by the name "Glow" when not assigned, starts hidden and fades
 * in while pressed; SetSize sizes it with the button.
 */
using UnityEngine;

public class UIGlowButton : UISimpleButton
{
	public UISprite glowSprite;
	
	Vector3 _scale;
	float _alpha;
	
	
	protected override void Awake()
	{
		base.Awake();
		
		if (glowSprite == null)
		{
			glowSprite = Util.FindComponent<UISprite>(transform, "Glow", true);
		}
		if (glowSprite != null)
		{
			// The authored alpha is kept as the pressed target before the glow is hidden.
			_alpha = glowSprite.color.a;
			glowSprite.color = Util.SetA(glowSprite.color, 0f);
		}
		_scale = textLabel.transform.localScale;
	}
	
	public override void SetSize(float width, float height)
	{
		if (glowSprite != null)
		{
			UIUtil.SetSize(glowSprite, width, height);
		}
		base.SetSize(width, height);
	}

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		
		if (glowSprite != null)
		{
			// Reads the state after the base OnPress has run; the fade lasts 0.05 s.
			TweenAlpha.Begin(glowSprite.gameObject, 0.05f, this.isPressed ? _alpha : 0f);
		}
	}
}
