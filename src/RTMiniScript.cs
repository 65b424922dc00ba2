using UnityEngine;

// A MiniScript timed on the real clock: a pause or slow motion does not hold it back.
public class RTMiniScript : MiniScript
{
	protected override float Now()
	{
		return Time.realtimeSinceStartup;
	}
}
