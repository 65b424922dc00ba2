/*
 * Shrinks a projector-based blood splash over AttenuationTime seconds by scaling its far clip
 * plane toward zero, then destroys the splash object. SetSplashSphere finds obstacle colliders
 * inside the splash sphere and moves each affected object, or the object its Context references,
 * to the default layer. A static dictionary counts how many live splashes touch each object.
 * OnDestroy lowers those counts, and when a count reaches zero it removes the entry and sets that
 * hierarchy's layer. A static counter tracks how many splash components exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class BloodSplashAttenuation : MonoBehaviour {
  public float AttenuationTime = 10f;
  private Projector _projector;
  private float _lifeTime;
  private float _initialFarClipPlane;
  private float _splashRadius;
  private Vector3 _splashCenter = Vector3.zero;
  /// <summary>
  /// Maps each object to the number of live splashes touching it. It is shared by every instance,
  /// created lazily in the first Awake, and never cleared here.
  /// </summary>
  private static Dictionary<GameObject, int> _globallyAffectedObjects; // Contains ALL effected objects, not only local ones
  /// <summary>
  /// May hold the same object more than once when several colliders resolve to one Context
  /// reference; each entry was counted separately and is decremented separately on destroy.
  /// </summary>
  private List<GameObject> _locallyAffectedObjects; // Only local effected objects
  private static int _numActiveSplashes = 0;
  
  void SetLayerForHierarchy(GameObject gameObject, int layer) {
    gameObject.layer = layer;
    for (int n = gameObject.transform.GetChildCount(), i = 0; i < n; i++) {
      SetLayerForHierarchy(gameObject.transform.GetChild(i).gameObject, layer);
    }
  }

  private void Awake() {
    if (_globallyAffectedObjects == null) {
      _globallyAffectedObjects = new Dictionary<GameObject, int>();
    }
    // Incremented before the projector check, so a component removed for lacking a Projector still
    // passes through OnDestroy and decrements it back.
    _numActiveSplashes++;
    _projector = gameObject.GetComponent<Projector>();
    if (_projector) {
      _initialFarClipPlane = _projector.farClipPlane;
    } else {
      Destroy(this);
    }
  }

  private void OnDestroy() {
    _numActiveSplashes--;
    if (_locallyAffectedObjects != null) {
      foreach (var locallyAffectedObj in _locallyAffectedObjects) {
        // Unity's null check skips objects already destroyed, and their dictionary entries are
        // left in place.
        if (locallyAffectedObj) {
          int numberOfAvailableSplashes = _globallyAffectedObjects[locallyAffectedObj];
          numberOfAvailableSplashes--;

          // Example: an object hit by two splashes holds 2. The first splash to die stores 1, and
          // the second removes the entry and resets the layer.
          if (numberOfAvailableSplashes == 0) {
            _globallyAffectedObjects.Remove(locallyAffectedObj);
            SetLayerForHierarchy(locallyAffectedObj, Const.LayerDefault);
          } else {
            _globallyAffectedObjects.Remove(locallyAffectedObj);
            _globallyAffectedObjects.Add(locallyAffectedObj, numberOfAvailableSplashes);
          }
        }
      }
    }
  }

  private void Update() {
    _lifeTime += Time.deltaTime;
    // Clamping makes the equality test below exact once the fade completes.
    _lifeTime = _lifeTime > AttenuationTime ? AttenuationTime : _lifeTime;

    // Example: with AttenuationTime 10 and 4 s elapsed, f = 0.6, so the far clip plane is 60% of
    // its initial value. Scaled Time.deltaTime is used, so pauses and bullet time stretch the
    // fade.
    float f = 1f - (_lifeTime / AttenuationTime);
    _projector.farClipPlane = _initialFarClipPlane * f;

    if (_lifeTime == AttenuationTime) {
      Destroy(gameObject);
    }
  }

  public void SetSplashSphere(Vector3 center, float radius) {
    _splashCenter = center;
    _splashRadius = radius;

    // Only colliders on Const.MaskObstacles layers are considered.
    Collider[] overlappedColliders = Physics.OverlapSphere(center, radius, Const.MaskObstacles);
    for (int n = overlappedColliders.Length, i = 0; i < n; i++) {
      Collider overlappedCollider = overlappedColliders[i];

      GameObject obj = overlappedCollider.gameObject;
      Context context = obj.GetComponent<Context>();
      // With a Context, its Reference object's whole hierarchy is relayered; otherwise only the
      // hit object's own layer changes.
      if (context) {
        obj = context.Reference;
      }

      if (_locallyAffectedObjects == null) {
        _locallyAffectedObjects = new List<GameObject>();
      }
      _locallyAffectedObjects.Add(obj);

      // Only the first splash touching an object changes its layer; later ones just raise the
      // count.
      if (_globallyAffectedObjects.ContainsKey(obj)) {
        int numberOfAvailableSplashes = _globallyAffectedObjects[obj];
        _globallyAffectedObjects.Remove(obj);
        _globallyAffectedObjects.Add(obj, numberOfAvailableSplashes + 1);
      } else {
        _globallyAffectedObjects.Add(obj, 1);
        if (context) {
          SetLayerForHierarchy(obj, Const.LayerDefault);
        } else {
          obj.layer = Const.LayerDefault;
        }
      }
    }
  }
 
  public Vector3 GetSplashSphereCenter() {
    return _splashCenter;
  }

  public float GetSplashSphereRadius() {
    return _splashRadius;
  }

  public static int GetNumActiveSplashes() {
    return _numActiveSplashes;
  }
}
