/*
 * A difficulty option button whose selected state swaps a Selection sprite in for a Tiles texture,
 * with the Selection sprite sized to match the button.
 */
using UnityEngine;
using Zenmetor.Localization;

public class MissionDifficultyButton : UISimpleButton
{
    private UISprite _selection;
    private UITexture _tiles;

    protected override void Awake()
    {
        base.Awake();
        GetComponent(ref _selection, "Selection");
        GetComponent(ref _tiles, "Tiles");

        background.color = Singleton.nui.colors.mainButtonNormal;
    }

    public override void SetSize(float width, float height)
    {
        _selection.SetSize(width, height);
        base.SetSize(width, height);
    }

    public bool selected
    {
        get
        {
            // Selection's active flag is the only record of the selected state.
            return _selection.gameObject.activeSelf;
        }
        set
        {
            _selection.gameObject.SetActive(value);
            _tiles.gameObject.SetActive(!value);
        }
    }
}
