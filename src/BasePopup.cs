/*
 * Base popup that builds a background sprite and a top-right close button when activated, then
 * lets subclasses resize the background and hide or extend the close button. The width and height
 * setters both go through the virtual SetSize, so an override sees every size change.
 */
using System;
using UnityEngine;

public class BasePopup : NUIPopup
{
    protected UIBaseButton _closeButton;
    protected UISprite _background;

    private float _width;
    private float _height;

    public bool closeButtonEnabled
    {
        get
        {
            return _closeButton.gameObject.activeSelf;
        }
        set
        {
            _closeButton.gameObject.SetActive(value);
        }
    }

    public void SetCloseButtonAction(Action onClick)
    {
        _closeButton.onClick += onClick;
    }

    public float width
    {
        get
        {
            return _width;
        }
        set
        {
            // Setting one dimension passes the other dimension's current value back through
            // SetSize.
            SetSize(value, height);
        }
    }

    public float height
    {
        get
        {
            return _height;
        }
        set
        {
            SetSize(width, value);
        }
    }

    public virtual void SetSize(float width, float height)
    {
        _width = width;
        _height = height;

        UIUtil.SetSize(_background, width, height);
    }
    
    protected override void OnActivate()
    {
        CheckPanelExists();

        _background = AttachPrefab<UISprite>("PopupBack", transform);
        SetSize(1100f, 600f);
        
        _closeButton = AttachPrefab<UIBaseButton>("CloseButton", transform);
        SetZOrder(_closeButton, -1);
        LayoutAbsolute(_closeButton, UIAnchorCustom.Side.TopRight, -60f, -50f, _background);
        // Plain assignment replaces any earlier handler, so SetCloseButtonAction only takes effect
        // when called after OnActivate, and it then adds to Close rather than replacing it.
        _closeButton.onClick = Close;

        base.OnActivate();
    }    
}
