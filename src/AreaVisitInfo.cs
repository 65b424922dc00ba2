using UnityEngine;

// Sent with "OnEnterArea": who came into which area.
public class AreaVisitInfo
{
	public Character visitor;
	public GameObject area;

	public AreaVisitInfo(Character visitor, GameObject area)
	{
		this.visitor = visitor;
		this.area = area;
	}
}
