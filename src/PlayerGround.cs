/*
 * Forwards trigger hits from either assigned foot collider to the Player found among the parents,
 * as a footstep.
 */
using UnityEngine;

public class PlayerGround : MonoBehaviour {

    public Collider LeftFoot;
    public Collider RightFoot;
    private Player _owner;

    void Start() {
        _owner = Util.FindComponentInParents<Player>(gameObject);
    }

    void OnTriggerEnter(Collider collider) {
        if (_owner) {
            if (collider == LeftFoot || collider == RightFoot) {
                _owner.OnFootstep(collider);
            }
        }
    }

}
