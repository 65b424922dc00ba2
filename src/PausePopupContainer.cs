/// <summary>
/// Base for pause menu pages, each built by Init from the page size.
/// </summary>
public abstract class PausePopupContainer : NUIElement
{
	public abstract void Init(PausePopup parentWindow, float width, float height);
}
