/*
 * Marks a spot that Awake snaps onto the nav mesh and that is drawn as a small cyan sphere; while
 * it is selected in the editor, lines are drawn to every ChickenPlace.
 */
using UnityEngine;

public class ChickenPlace : MonoBehaviourExt
{
	void Awake()
	{
		LogTo("Mission.Cover");
		Util.PlaceOnNavMesh(gameObject);
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(transform.position, 0.15f);

        if (Util.IsSelectedInEditor(gameObject))
        {
            foreach (ChickenPlace o in Util.FindObjectsOfType<ChickenPlace>())
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(transform.position, o.transform.position);
            }
        }
	}
}
