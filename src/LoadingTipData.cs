/*
 * Holds a tip index, a text id and its text parameters.
 */
using UnityEngine;

public class LoadingTipData : BaseData {
	public int tipIndex;
	public string tipTextId;
	public string tipTextParams;

	public LoadingTipData() : base() {
	}
}
