using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A place enemies appear at. A spawn may be kept for onslaught enemies, for the ED-209 (chicken), for drones or
// for enemies that jump in: those first walk to the child "JumpFrom" and jump to the child "JumpTo". A drone flies
// through the children "Waypoint..." (in the order of their names) before it takes its place. Enemy covers that name
// this spawn as theirs add themselves to its covers; such a spawn serves those covers only.
public class Spawn : MonoBehaviour
{
	public bool onslaught;
	public bool chicken;
	public bool drone;
	public bool jump;

	[NonSerialized]
	public List<EnemyCover> covers = new List<EnemyCover>();

	public Vector3 jumpFrom
	{
		get { return ChildPosition("JumpFrom"); }
	}

	public Vector3 jumpTo
	{
		get { return ChildPosition("JumpTo"); }
	}

	public List<Vector3> waypoints
	{
		get
		{
			return Util.FindCustomChildren(this, c => c.name.StartsWith("Waypoint"))
				.OrderBy(c => c.name)
				.Select(c => c.transform.position)
				.ToList();
		}
	}

	Vector3 ChildPosition(string childName)
	{
		Transform child = transform.Find(childName);
		return child != null ? child.position : transform.position;
	}
}
