/*
 * Turns hit points into a number of elements that should stay intact, and deactivates
 * ("fractures") elements until the active count matches. An element can fracture only when its
 * condition objects allow it, so damage may leave more elements standing than the hit points call
 * for. Those extra elements are cleared later when Update runs FractureAll. Each hit first tries
 * the element that was struck, then the one nearest the hit point, then any element that is
 * eligible. When the effect prefab has a particle system, each element gets one hidden fracture
 * effect that is played when it breaks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class contains all information about the object's destructible elements and a reference to a particle prefab.
/// </summary>
public class DestructibleObject : Destructible
{
	[System.Serializable]
	public class Element {
		public GameObject gameObject;
		public GameObject[] condition;
	}

	/// <summary>
	/// Caches the effect object, its transform and its particle system for each element. The
	/// dictionary stores a copy of this struct, so clearing fields inside Powder changes only the
	/// copy that was fetched.
	/// </summary>
	protected struct FracItem { // Helper struct for fragments, without it we would end up with lot of container lookups... ouch
		public GameObject effectGO;
		public Transform effectTransform;
		public ParticleSystem effectPS;

		public void Powder () {
			if (effectGO) {
				effectGO.SetActive (true);
				effectPS.Play (true);
				// The effect object is destroyed 0.1 s after its particle duration, so the burst
				// can finish first.
				Destroy (effectGO, effectPS.duration + 0.1f);
				effectGO = null;
				effectTransform = null;
				effectPS = null;
			}
		}
	}

	// Object variables
	public Element[] elements;
	public GameObject fractureEffect;

	private Dictionary<GameObject, FracItem> _fractures = new Dictionary<GameObject, FracItem>();
	private bool[] _evaluationBuffer;
	private float _hitPoints;

	/// <summary>
	/// Returns current hitpoints for this object.
	/// </summary>
	public float hitPoints {
		get { return _hitPoints; }
	}

	/// <summary>
	/// Returns quantity of non exploded elements, including already exploded, but still evaluating ones.
	/// </summary>
	public int numActiveElements
	{
		get 
		{
			int count = 0;
			if( elements != null )
			{
				for( var i = 0; i < elements.Length; i++ )
				{
					if( elements[i].gameObject.activeSelf )
						count = count + 1;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Returns quantity of non exploded elements, not including already exploded, but still evaluating ones.
	/// </summary>
	public int numIntegralElements
	{
		get {
			// This uses integer division over maxHitPoints and allows Length + 1 bands. For
			// example, with 3 elements and 100 max: 100 HP gives 400/100 = 4, which is clamped to
			// 3; 74 HP gives 2; 24 HP gives 0, and the object counts as destroyed.
			return elements != null ? Mathf.Clamp((int)_hitPoints * (elements.Length + 1) / maxHitPoints, 0, elements.Length) : 0;
		}
	}

	#region Protected
	/// <summary>
	/// Sizes the shared buffer to the largest number of condition groups on any element, which is
	/// one plus the number of null separators. Every element must have a non-null condition array.
	/// </summary>
	private void InitEvaluationBuffer() {
		if (elements == null) {
			Debug.LogError ("Invalid destructible object: " + name + " (object contains no elements)");
			Destroy (this);
			return;
		}
		int maxCondition = 0;
		for (int i = 0; i < elements.Length; i++) {
			int maxConditionPart = 1;
			for (int j = 0; j < elements[i].condition.Length; j++) {
				if (elements[i].condition[j] == null) {
					maxConditionPart++;
				}
			}
			maxCondition = Mathf.Max (maxCondition, maxConditionPart);
		}
		_evaluationBuffer = new bool[maxCondition];
	}

	/// <summary>
	/// Null entries split condition into groups. A group is satisfied when all of its objects are
	/// inactive, and the element passes when any group is satisfied or the array is empty. For
	/// example, [A, B, null, C] passes when A and B are both inactive, or when C is inactive. A
	/// group that holds no objects never passes.
	/// </summary>
	private bool EvaluateCondition(Element element) {
		if (element.condition.Length == 0) {
			return true;
		}
		for (int i = 0; i < _evaluationBuffer.Length; i++) {
			_evaluationBuffer[i] = false;
		}
		int index = 0;
		bool countSuccess = true;
		for (int i = 0; i < element.condition.Length; i++) {
			if (element.condition[i] != null) {
				_evaluationBuffer[index] = countSuccess && !element.condition[i].activeSelf;
				countSuccess = _evaluationBuffer[index];
			} else {
				index++;
				countSuccess = true;
			}
		}
		for (int i = 0; i < _evaluationBuffer.Length; i++) {
			if (_evaluationBuffer[i]) {
				return true;
			}
		}
		return false;
	}

	protected override void Awake()
	{
		// The buffer must exist before any damage is evaluated. Hit points start full, using
		// maxHitPoints as it stands after base.Awake.
		InitEvaluationBuffer();
		base.Awake();
		_hitPoints = maxHitPoints;
		InitFractures();
	}

	private void InitFractures() {
		// Without a particle system on the prefab, no effects are created, and Fracture silently
		// skips the effect.
		bool useEffect = fractureEffect && fractureEffect.particleSystem;
		if (!useEffect) {
			return;
		}
		foreach (Element element in elements) {
			Transform elementTransform = element.gameObject.transform;
			FracItem fracItem;
			fracItem = new FracItem();
			Collider elementCollider = element.gameObject.GetComponent<Collider>();
			Bounds bounds = (elementCollider ? elementCollider : element.gameObject.GetComponentInChildren<Collider>()).bounds;
			Vector3 localCenter = elementTransform.worldToLocalMatrix.MultiplyPoint(bounds.center);
			// Converting the bounds centre to local space and back places the hidden effect at the
			// world-space centre of the element's collider, or of its first child collider.
			fracItem.effectGO = Instantiate (fractureEffect, elementTransform.position + elementTransform.localToWorldMatrix.MultiplyVector(localCenter), elementTransform.rotation) as GameObject;
			fracItem.effectTransform = fracItem.effectGO.transform;
			fracItem.effectGO.SetActive (false);
			fracItem.effectPS = fracItem.effectGO.particleSystem;
			_fractures[element.gameObject] = fracItem;
		}
	}

	/// <summary>
	/// Returns the fracturable element closest to specified point.
	/// </summary>
	/// <param name="hitPoint">Specified point used to calculate distance with element's collider "bounds.center".</param>
	/// <returns>An active element with closest distance to specified point.</returns>
	private Element GetFractureTarget(Vector3 hitPoint) {
		Element element = null;
		float nearestDistance = float.MaxValue;
		foreach (Element item in elements) {
			if (item.gameObject.activeSelf && EvaluateCondition(item)) {
				Collider collider = item.gameObject.collider;
				collider = collider ? collider : item.gameObject.GetComponentInChildren<Collider>();
				if (collider) {
					float distance = (collider.bounds.center - hitPoint).magnitude;
					if (nearestDistance > distance) {
						nearestDistance = distance;
						element = item;
					}
				}
			}
		}
		return element;
	}

	/// <summary>
	/// Fracturing all needed elements.
	/// </summary>
	/// <param name="instant">If true all possible elements will be "destroyed", otherwise they could wait for evaluation conditions.</param>
	private void FractureAll(bool instant) {
		// Each pass fractures the first active element whose conditions allow it. The loop stops
		// when the counts match, or when a pass finds nothing eligible.
		while (numActiveElements > numIntegralElements) {
			bool evaluated = false;
			for (int i = 0; i < elements.Length; i++) {
				if (elements[i].gameObject.activeSelf && Fracture(elements[i], instant)) {
					evaluated = true;
					break;
				}
			}
			if (!evaluated) {
				break;
			}
		}
	}

	private bool Fracture(Element element, bool instant) {
		if (EvaluateCondition(element)) {
			// Fanfare!
			FracItem fracItem;
			// Instant fractures skip the particle effect.
			if (!instant && _fractures.TryGetValue(element.gameObject, out fracItem)) {
				fracItem.Powder ();
			}

			// The element moves to the ragdoll layer before it is deactivated.
			Util.SetLayer(element.gameObject, Const.LayerRagdoll);
			element.gameObject.SetActive(false);
			return true;
		}
		return false;
	}
	#endregion

	#region Public
	private void Damage (HitInfo hitInfo) {
		// For example, with 30 HP left and a 50 damage hit, actualDamage is 30 and HP reaches 0.
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage); // clamp actual damage value, so overflow will not be counted
		_hitPoints -= hitInfo.actualDamage;

		// Fragment silent element if fire was received by the parent
		if (numActiveElements > numIntegralElements && hitInfo.hitObject == gameObject) {
			for (int i = 0; i < elements.Length; i++) {
				if (elements[i].gameObject.activeSelf && EvaluateCondition(elements[i])) {
					hitInfo.hitObject = elements[i].gameObject;
					break;
				}
			}
		}

		bool evaluated = false;
		if (numActiveElements > numIntegralElements) {
			for (int i = 0; i < elements.Length; i++) {
				if (elements[i].gameObject == hitInfo.hitObject && Fracture(elements[i], false)) {
					evaluated = true;
					break;
				}
			}
		}

		// If the struck element could not break, the element whose collider centre is nearest the
		// hit point breaks instead.
		if (numActiveElements > numIntegralElements && !evaluated) {
			Element element = GetFractureTarget(hitInfo.hitPoint);
			if (element != null) {
				evaluated = Fracture(element, false);
			}
		}

		// As a last resort, elements break in array order until the counts match. If a pass
		// changes nothing, no element can meet its conditions, so a warning is logged and the loop
		// ends.
		while (numActiveElements > numIntegralElements && !evaluated) {
			int count = numActiveElements;
			for (int i = 0; i < elements.Length; i++) {
				if (elements[i].gameObject.activeSelf && Fracture(elements[i], false)) {
					break;
				}
			}
			if (count == numActiveElements) {
				Debug.LogWarning("DestructibleObject " + gameObject.name + " has some bad elements!");
				break;
			}
		}

        // Once no integral elements remain, hit points are zeroed so hitPoints reports 0.
        if (IsDestroyed())
            _hitPoints = 0.0f;
	}

	private void Damage (ExplosionInfo explosionInfo) {
		explosionInfo.actualDamage = Mathf.Min(_hitPoints, explosionInfo.damage);
		_hitPoints -= explosionInfo.actualDamage;

		// An explosion breaks at most one element, the first eligible one. Any remaining imbalance
		// is left for FractureAll in Update.
		if (numActiveElements > numIntegralElements) {
			for (int i = 0; i < elements.Length; i++) {
				if (elements[i].gameObject.activeSelf && Fracture(elements[i], false)) {
					break;
				}
			}
		}

        if (IsDestroyed())
            _hitPoints = 0.0f;
	}

	public override void OnDamage(DamageInfo damageInfo) {
		if (damageInfo is HitInfo) {
			Damage (damageInfo as HitInfo);
		} else if (damageInfo is ExplosionInfo) {
			Damage (damageInfo as ExplosionInfo);
		}
		base.OnDamage (damageInfo);
	}

	/// <summary>
	/// Returns true if all elements exploded.
	/// </summary>
	public override bool IsDestroyed()
	{
		return numIntegralElements == 0;
	}

	public override void InstantDestroy()
	{
		// Clearing the prefab and zeroing hit points makes numIntegralElements 0, so FractureAll
		// breaks every element it can, without effects.
		fractureEffect = null;
		_hitPoints = 0;
		FractureAll (true);
		base.InstantDestroy();
	}
    #endregion

    #region Private
    protected override void Update()
    {
        // This is throttled by Util.DoRarely. It breaks elements that were left over after their
        // conditions became satisfied since the last hit.
        if (Util.DoRarely(this, "SELFDESTRUCT", 1.0f))
        {
            FractureAll(true);
        }
    }
    #endregion
}
