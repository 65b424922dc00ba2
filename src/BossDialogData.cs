using UnityEngine;

public class BossDialogData : BaseData {
	public string boss;
	public int moment;	// 0 - before the story mission, 1 - after it
	public int num;		// order of the line in the dialog
	public int speaker;	// 1 or 2
	public string text;

	public BossDialogData() : base() {
	}
}
