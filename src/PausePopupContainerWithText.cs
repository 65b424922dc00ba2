/*
 * Builds a vertically scrolling page holding one wide text label; subclasses call base Init before
 * SetText.
 */
using static AJavaTools;
using UnityEngine;
using UnityCommon;

public class PausePopupContainerWithText : PausePopupContainer
{
	UILabel _textLabel;

	public override void Init(PausePopup parentWindow, float width, float height)
	{
		OnActivate();
		
		UIScrollController scroll = Util.CreateGameObject<UIScrollController>("SimpleScroll");
		Util.AddChildAndReset(cachedTransform, scroll.transform);

		// The clip area is 200 wider than the page; the drag scale (0,1,0) allows only vertical
		// dragging.
		scroll.panel.clipRange = new Vector4(0F, 0F, width + 200F, height);
		scroll.draggablePanel.scale = new Vector3(0F, 1F, 0F);
		Util.SetLocal(scroll.transform, 0F, 0F, -7);

		scroll.inputCollider.size = new Vector3(width, 13000F, 0F);

		scroll.draggablePanel.disableDragIfFits = true;

		_textLabel = AttachLabel(34F, (int)width);
		Util.AddChildAndReset(scroll.items, _textLabel.cachedTransform);
		_textLabel.pivot = UIWidget.Pivot.TopLeft;
		UIUtil.SetFontSize(_textLabel, 23F);

		Util.SetLocalX(_textLabel.cachedTransform, -_textLabel.lineWidth / 2);

		RegisterTempComponent(_textLabel.gameObject.AddComponent<UIDragPanelContents>());

		// Shifts the content up by half the height minus 50, so the text starts near the top; e.g.
		// height 800 moves it 350.
		scroll.draggablePanel.MoveRelative(new Vector3(0F, height / 2F - 50F, 0F));
	}

	protected void SetText(string text)
	{
		_textLabel.text = text;
	}
}
