/*
 * Drives a compact button made of a backing sprite, a tiled texture, a vertical accent line and
 * one or two text rows centered on the back. It remembers its style, so that toggling the disabled
 * state can restore the previous style. SetSize, SetStyle and SetText each stop and clear the
 * shared animation list before changing the parts. A press swaps the back's shader until release.
 * PlayAppearAnimation plays staggered reveal animations only when the quality setting allows it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMainButton : UIBaseButton
{
	public enum Style
	{
		Normal,
		Positive,
		Negative,
		Disabled,
		Misc,
		Swap
	}
	
	/// <summary>
	/// FitSizeToText never goes below this width and always resets the height to 168.
	/// </summary>
	public const float defaultWidth = 324f;
	public const float defaultHeight = 168f;
	
	public Style defaultStyle;
	
	[Compact]
	public Vector2 additionalColliderSize;
	
	UISprite _back;
	UILabel _label1;
	UILabel _label2;
	UISprite _line;
	UITexture _tiles;
	
	public float width = defaultWidth;
	public float height = defaultHeight;
	
	/// <summary>
	/// _currentStyle is written on every SetStyle call; _lastStyle holds the style to return to
	/// when the button is enabled again.
	/// </summary>
	Style _currentStyle;
	Style _lastStyle;
	
	public UILabel label1 { get { return _label1; }}
	public UILabel label2 { get { return _label2; }}

	List<NUIChangeShader> _changedShaders = new List<NUIChangeShader>();
	
	UIAnimationList _anims = new UIAnimationList(16);
	
	public void SetWidth(float w)
	{
		SetSize(w, height);
	}
	
	public void SetHeight(float h)
	{
		SetSize(width, h);
	}

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _back, "Back");
		GetComponent(ref _label1, "Label1");
		GetComponent(ref _label2, "Label2");
		GetComponent(ref _line, "Line");
		GetComponent(ref _tiles, "Tiles");
		// Gives this button its own copy of the tiles material, so the _Scale set in SetSize
		// affects only this button.
		_tiles.material = new Material(_tiles.material);
		
		SetSize(width, height);
		SetStyle(defaultStyle);
	}

	
	
	public void SetStyle(Style style)
	{
		// Recorded first so that OnDisabled can save it.
		_currentStyle = style;
		
		_anims.StopAndClear();
		UIColors c = Singleton.nui.colors;
		switch (style)
		{
			case Style.Normal:
				SetColors(c.mainButtonNormal, c.mainButtonNormal);
				break;
			case Style.Positive:
				SetColors(c.mainButtonPositive, c.mainButtonPositive);
				break;
			case Style.Negative:
				SetColors(c.mainButtonNegative, c.mainButtonNegative);
				break;
			case Style.Disabled:
				SetColors(c.mainButtonDisabled, c.mainButtonDisabled);
				break;
			case Style.Misc:
				SetColors(c.mainButtonMisc, c.mainButtonMisc);
				break;
			case Style.Swap:
				SetColors(c.mainButtonSwap, c.mainButtonSwap);
				break;
			
		}
		
		// Disabled dims both labels to 30 percent alpha; any other style restores full alpha.
		_label1.alpha = style == Style.Disabled ? 0.3f : 1f;
		_label2.alpha = style == Style.Disabled ? 0.3f : 1f;
	}
	
	void SetColors(Color back, Color line)
	{
		_back.color = back;
		// The line gets the back color doubled on every channel, alpha included.
		_line.color = back * 2f;
	}	
	
	public virtual void SetSize(float width, float height)
	{	
		_anims.StopAndClear();
		
		this.width = width;
		this.height = height;
		
		float lineLeft = UIUtil.GetWidth(_line) / 2f + 4f;
		
		Util.SetLocal(_line.cachedTransform, -width / 2f, 0f, 0f);
		
		UIUtil.SetSize(_back, width - lineLeft, height);
		Util.SetLocal(_back.cachedTransform, lineLeft, 0f, 0f);
		
		
		UIUtil.SetSize(_tiles, UIUtil.GetWidth(_back) - 16f, UIUtil.GetHeight(_back) - 16f);
		Util.SetLocal(_tiles.cachedTransform, lineLeft, 0f, -5f);
		// Tiles size over texture size makes the texture repeat instead of stretch.
		_tiles.material.SetVector("_Scale", new Vector4(UIUtil.GetWidth(_tiles) / _tiles.mainTexture.width, UIUtil.GetHeight(_tiles) / _tiles.mainTexture.height, 0f, 0f));

		UIUtil.SetHeight(_line, height - 8f);
		
		// The collider covers the full width, line included, plus the extra size.
		boxCollider.size = new Vector3(width + additionalColliderSize.x, height + additionalColliderSize.y, 0);
	}
	
	public void SetText(string text)
	{
		// Passing null makes this a single centered line.
		SetText(text, null);
	}
	
	/// <summary>
	/// A null or empty second text means one line, with label1 at y 0; otherwise label1 sits at 25
	/// and label2 at -45. Both use the back's current x, so call this again after SetSize.
	/// </summary>
	public virtual void SetText(string text1, string text2)
	{
		_anims.StopAndClear();
		
		bool oneLine = string.IsNullOrEmpty(text2);
		
		_label1.text = text1;
		_label2.text = text2;
		Util.SetLocal(_label1.cachedTransform, _back.cachedTransform.localPosition.x, oneLine ? 0 : 25, -10f);
		Util.SetLocal(_label2.cachedTransform, _back.cachedTransform.localPosition.x, -45f, -10f);
	}
	
	public void FitSizeToText()
	{
		// Text 200 wide gives 300, so the width stays at 324; text 400 wide gives 500.
		float textW = UIUtil.GetTextSize(_label1).x + 100f;
		SetSize(Mathf.Max(textW, defaultWidth), defaultHeight);
	}
	
	protected override void OnPress(bool isPressed)
	{		
		// The base handler runs first, and the branch below reads the isPressed state it leaves
		// rather than the argument.
		base.OnPress(isPressed);
			
		if (this.isPressed)
		{
			var swap = NUIChangeShader.Apply(_back, Singleton.nui.effectsManager.selfLumShader);
			swap.material.SetFloat("_Multiplier", 1.5f);
			_changedShaders.Add(swap);

		}
		else
		{
			foreach (NUIChangeShader changedShader in _changedShaders)
			{
				changedShader.Revert();
			}
			_changedShaders.Clear();
		}
		
		
	}

	/// <summary>
	/// Saves the current style on disable and restores it on enable. Example: a Positive button,
	/// when disabled, stores Positive and shows Disabled, then shows Positive again when enabled.
	/// _lastStyle is written only on disable, so two disables in a row store Disabled itself.
	/// </summary>
	protected override void OnDisabled(bool disabled)
	{
		if (disabled)
		{
			_lastStyle = _currentStyle;
		}
		SetStyle(disabled ? Style.Disabled : _lastStyle);
	}
	
	public bool IsPlaying()
	{
		return _anims.IsPlaying();
	}
	
	public void PlayAppearAnimation(float delay = 0f)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		// With advanced UI animations turned off, nothing plays and the button keeps its current
		// look.
		if (!Singleton.quality.AdvancedUIAnimations)
		{
			return;
		}
		
		
		_anims.StopAndClear();
		
		// Fades this object and all its children, inactive ones included, up from 0.01 alpha.
		UIAnimationAlpha alphaAnimation = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.1f, Interpolators.EasingType.BackIn);
		alphaAnimation.animateChildren = true;
		alphaAnimation.includeInactive = true;
		
		_anims.Add(alphaAnimation);
		
		_anims.Add(_back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.2f));
		_anims.Add(_tiles.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.2f));
		// With delay 0.5, the fade, back, tiles and line start at 0.5, typing at 0.6 and
		// distortion at 0.7.
		_anims.Add(_label1.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f));
		_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label1.gameObject)).Setup(delay + 0.2f, 0.3f));
		
		// The second label animates only when its object is active.
		if (_label2.gameObject.activeSelf)
		{
			_anims.Add(_label2.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label2.gameObject)).Setup(delay + 0.2f, 0.3f));
		}
		
		_anims.Add(_line.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1f, 0.001f), Vector2.one, delay, 0.2f));
		
		_anims.Play();
	}
}
