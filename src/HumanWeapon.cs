/*
 * Builds and manages the on-character model of the current weapon. When OnSwitchWeapon arrives,
 * the previous parts are destroyed, the weapon's model is instantiated, its "weapon1/2" and
 * "magazine1/2" children are moved onto same-named dummies in this character's hierarchy, and
 * barrel nodes are found for muzzle lookups; the rest of the instantiated model is then destroyed.
 * Animation event handlers use the stored magazine parts to throw physics copies of clips and to
 * hide or show magazines during reloads. Update aims an optional laser from the first muzzle each
 * frame.
 */
using UnityEngine;

public class HumanWeapon : MonoBehaviourExt
{
	/// <summary>
	/// Shared count across all instances: raised in SetupAnimationEvents, lowered in OnDestroy and
	/// clamped so it never drops below zero.
	/// </summary>
	static int g_AnimationEventListeners = 0 ;
	private const float HorizontalThrowVel = 15f ;
	private const float VerticalThrowRatio = 0.2f ;
	private const float ThrowDistanceToVelocityRatio = 1.5f ;

	/// <summary>
	/// Slot 1 parts serve one- and two-handed weapons and the first gun of a dual wield; slot 2
	/// parts are only filled for dual wield.
	/// </summary>
	GameObject m_weaponModel1, m_weaponModel2 ;
	GameObject m_magazineModel1, m_magazineModel2 ;
	GameObject m_barrel1, m_barrel2 ;
	/// <summary>
	/// Added to each magazine so its tracked Velocity and AngularVelocity can seed the thrown clip
	/// copy in AnimateAmmoClip.
	/// </summary>
	MotionCapture m_magazine1MC, m_magazine2MC ;
	Weapon m_weapon ;
	bool _isPlayer ;
	Visual.Laser laser ;

	void Awake()
	{
		LogTo("Char.Human.HumanWeapon");
		Character character = GetComponent<Character>() ;
		_isPlayer = character is Player ;

		if ( character.HasLaserSight() )
		{
			laser = Visual.CreateLaser(this.gameObject) ;
		}
	}

	void Start()
	{
		SetupAnimationEvents() ;
	}

	void OnDestroy()
	{
		g_AnimationEventListeners-- ;
		g_AnimationEventListeners = (g_AnimationEventListeners<0) ? 0 : g_AnimationEventListeners ;
	}

	void SetupAnimationEvents()
	{
		g_AnimationEventListeners++;
		if ( g_AnimationEventListeners > 1 )
			return ;
	}

	void Update()
	{
		if (laser != null && laser.renderer != null) {
			Human human = GetComponent<Human>();
			laser.barrel = GetMuzzle(m_weapon, 0) ;
			// The laser shows as active only for a Bot whose laser is on; any other Human passes
			// false.
			Visual.UpdateLaser(laser, (human is Bot && (human as Bot).IsLaserActive()), 1f, human.shootingTo) ;
		}
	}

	public void OnSwitchWeapon ( Weapon weapon )
	{
		// Reselecting the same weapon, as the inventory does at start, does not rebuild the model.
		if ( m_weapon==weapon )
			return ;
		Weapon prev = m_weapon ;
		InstantiateWeaponModel (weapon) ;
	}

	void InstantiateWeaponModel ( Weapon weapon )
	{
		if ( m_weapon )
			m_weapon.OnHide() ;

		m_barrel1 = null ;
		m_barrel2 = null ;
		if ( m_weaponModel1 )
			Destroy (m_weaponModel1) ;
		if ( m_weaponModel2 )
			Destroy (m_weaponModel2) ;
		if ( m_magazineModel1 )
			Destroy (m_magazineModel1) ;
		if ( m_magazineModel2 )
			Destroy (m_magazineModel2) ;
		m_magazine1MC = m_magazine2MC = null ;
		m_weapon = weapon ;
		// With a null weapon every part stays cleared and OnDraw is skipped.
		if ( weapon != null )
		{
			GameObject go = weapon.InstantiateModel() ;
			MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>() ;
			foreach (MeshRenderer r in renderers)
			{
				r.useLightProbes = true ;
				// Only the player's parts get a BoxCollider and a kinematic Rigidbody, which
				// physics will not move, so they keep following the hand.
				if ( _isPlayer ) 
				{
					r.gameObject.AddComponent<BoxCollider>() ;
					r.gameObject.AddComponent<Rigidbody>().isKinematic = true ;
				}
			}

			// An operation type outside these three leaves all parts null, so GetMuzzle falls back
			// to this transform.
			switch (weapon.operation) {
			case WeaponData.OperationType.OneHanded:
				m_weaponModel1 = ConnectWeaponModel("weapon1", go) ;
				m_magazineModel1 = ConnectWeaponModel("magazine1", go) ;
				if ( m_magazineModel1 )
					m_magazine1MC = m_magazineModel1.AddComponent<MotionCapture>() ;
				m_barrel1 = Util.FindChildInHierarchy(m_weaponModel1, "barrel1") ;
				// The barrel may sit inside the magazine instead of the weapon body, so that is
				// searched second.
				m_barrel1 = m_barrel1 ? m_barrel1 : Util.FindChildInHierarchy(m_magazineModel1, "barrel1") ;
				break ;
			case WeaponData.OperationType.TwoHanded:
				m_weaponModel1 = ConnectWeaponModel("weapon1", go) ;
				m_magazineModel1 = ConnectWeaponModel("magazine1", go) ;
				if ( m_magazineModel1 )
					m_magazine1MC = m_magazineModel1.AddComponent<MotionCapture>() ;
				m_barrel1 = Util.FindChildInHierarchy(m_weaponModel1, "barrel1") ;
				m_barrel1 = m_barrel1 ? m_barrel1 : Util.FindChildInHierarchy(m_magazineModel1, "barrel1") ;
				break ;
			case WeaponData.OperationType.DualWield:
				m_weaponModel1 = ConnectWeaponModel("weapon1", go) ;
				m_magazineModel1 = ConnectWeaponModel("magazine1", go) ;
				if ( m_magazineModel1 )
					m_magazine1MC = m_magazineModel1.AddComponent<MotionCapture>() ;
				m_barrel1 = Util.FindChildInHierarchy(m_weaponModel1, "barrel1") ;
				m_barrel1 = m_barrel1 ? m_barrel1 : Util.FindChildInHierarchy(m_magazineModel1, "barrel1") ;
				m_weaponModel2 = ConnectWeaponModel("weapon2", go) ;
				m_magazineModel2 = ConnectWeaponModel("magazine2", go) ;
				if ( m_magazineModel2 )
					m_magazine2MC = m_magazineModel2.AddComponent<MotionCapture>() ;
				m_barrel2 = Util.FindChildInHierarchy(m_weaponModel2, "barrel2") ;
				m_barrel2 = m_barrel2 ? m_barrel2 : Util.FindChildInHierarchy(m_magazineModel2, "barrel2") ;
				break ;
				}

			weapon.SetupModel(m_weaponModel1, m_weaponModel2) ;
			// Safe only because the needed children were already reparented to the hand dummies;
			// everything left under go is discarded.
			Destroy (go) ;

			// DontRequireReceiver keeps Unity from logging an error when no component handles the
			// draw animation.
			gameObject.SendMessage("OnPlayDrawAnimation", weapon, SendMessageOptions.DontRequireReceiver) ;
		}

		if ( m_weapon )
			m_weapon.OnDraw() ;
	}

	GameObject ConnectWeaponModel ( string dummyName, GameObject source )
	{
		GameObject weapon = Util.FindChildInHierarchy(source, dummyName) ;
		GameObject weaponhand = Util.FindChildInHierarchy(this.gameObject, dummyName) ;
		if ( weapon && weaponhand )
		{
			weapon.transform.position = weaponhand.transform.position ;
			weapon.transform.eulerAngles = weaponhand.transform.eulerAngles ;
			// Pose is copied before parenting and scale then reset to one, so the part sits
			// exactly on the dummy.
			weapon.transform.parent = weaponhand.transform ;
			weapon.transform.localScale = Vector3.one ;
			return weapon ;
		}
		return null ;
	}

	void AnimateAmmoClip(GameObject ammoClipObject, MotionCapture motion)
	{
		MeshRenderer[] clip = ammoClipObject.GetComponentsInChildren<MeshRenderer>() ;
		GameObject clone = null ;
		foreach (MeshRenderer m in clip)
		{
			// Only one clone of the whole magazine is made; the first renderer's bounds size its
			// collider. For example, an extents.z of 0.1 shifts the center 0.05 forward.
			if ( clone == null )
			{
				clone = Instantiate(ammoClipObject) as GameObject ;
				clone.transform.parent = null ; // To preserve world position/rotation
				clone.transform.position = ammoClipObject.transform.position ;
				clone.transform.eulerAngles = ammoClipObject.transform.eulerAngles ;
				clone.transform.parent = Scene.Groups.Ragdolls ;
				clone.AddComponent<Rigidbody>() ;
				clone.AddComponent<BoxCollider>() ;
				clone.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous ;
				clone.GetComponent<Rigidbody>().velocity = motion.Velocity() ;
				clone.GetComponent<Rigidbody>().angularVelocity = motion.AngularVelocity() ;
				clone.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Extrapolate ;
				clone.GetComponent<BoxCollider>().extents = m.bounds.extents ;
				clone.GetComponent<BoxCollider>().center += Vector3.forward*m.bounds.extents.z*0.5f ;
				clone.GetComponent<BoxCollider>().material.bounciness = 0.1f ;
				clone.GetComponent<BoxCollider>().material.dynamicFriction = 0.9f ;
				clone.GetComponent<BoxCollider>().material.bounceCombine = PhysicMaterialCombine.Minimum ;
				clone.GetComponent<BoxCollider>().material.frictionCombine = PhysicMaterialCombine.Minimum ;
				clone.layer = Const.LayerRagdoll ;
				Singleton.visual.HideOverlays(clone) ;
			}
		}
		// The original stays in place but invisible; ShowAmmoClip re-enables it later. A magazine
		// without renderers spawns no clone.
		foreach (MeshRenderer m in clip)
			m.enabled = false ;
	}

	void HideAmmoClip(GameObject ammoClipObject)
	{
		MeshRenderer[] clip = ammoClipObject.GetComponentsInChildren<MeshRenderer>() ;
		foreach (MeshRenderer m in clip)
			m.enabled = false ;
	}

	void ShowAmmoClip(GameObject ammoClipObject)
	{
		MeshRenderer[] clip = ammoClipObject.GetComponentsInChildren<MeshRenderer>() ;
		foreach (MeshRenderer m in clip)
			m.enabled = true ;
	}

	/// <summary>
	/// Event states: 0 throws the first clip and 1 shows it again; dual wield adds 2 and 3 for the
	/// second. Other values do nothing. The operation is read from the inventory's current weapon,
	/// not m_weapon.
	/// </summary>
	void OnReloadingAnimationEvent(int state)
	{
		switch (GetComponent<Human>().inventory.weapon.operation) {
		case WeaponData.OperationType.OneHanded:
		case WeaponData.OperationType.TwoHanded:
			switch ( state )
			{
			case 0:
				AnimateAmmoClip(m_magazineModel1, m_magazine1MC) ;
				break ;
			case 1:
				ShowAmmoClip(m_magazineModel1) ;
				break ;
			}
			break ;
		case WeaponData.OperationType.DualWield:
			switch ( state )
			{
			case 0:
				AnimateAmmoClip(m_magazineModel1, m_magazine1MC) ;
				break ;
			case 1:
				ShowAmmoClip(m_magazineModel1) ;
				break ;
			case 2:
				AnimateAmmoClip(m_magazineModel2, m_magazine2MC) ;
				break ;
			case 3:
				ShowAmmoClip(m_magazineModel2) ;
				break ;
			}
			break ;
		}
	}

	void OnLauncherReloadingEvent(int state)
	{
		switch ( state )
		{
		case 0:
			HideAmmoClip(m_magazineModel1) ;
			// RequireReceiver makes Unity log an error if nothing in this hierarchy handles
			// ShowDummyAmmo.
			BroadcastMessage("ShowDummyAmmo", true, SendMessageOptions.RequireReceiver) ;
			break ;
		case 1:
			ShowAmmoClip(m_magazineModel1) ;
			break ;
		}
	}

	void OnChamberShell(int state)
	{
		if ( m_weapon && m_weapon.GetAmmoClipSize() > 0 && m_weapon.GetAmmoInClip() > 0 )
		{
		}
	}

	public void ShowWeapon( bool show = true )
	{
		if ( m_weaponModel1 )
			m_weaponModel1.SetActive(show) ;
		if ( m_weaponModel2 )
			m_weaponModel2.SetActive(show) ;
		if ( m_magazineModel1 )
			m_magazineModel1.SetActive(show) ;
		if ( m_magazineModel2 )
			m_magazineModel2.SetActive(show) ;
	}

	void DropObject(GameObject obj, float mass, float drag)
	{
		// Clones the object at its current world pose; the source itself is left untouched.
		GameObject clone = Instantiate(obj, obj.transform.position, obj.transform.rotation) as GameObject ;
		clone.layer = Const.LayerRagdoll ;
		// Physics
		MeshFilter meshFilter = clone.GetComponent<MeshFilter>() ;
		Bounds bounds = meshFilter.mesh.bounds ;
		BoxCollider collider = clone.AddComponent<BoxCollider>() ;
		// Mesh bounds are local, so extents times two gives the full box size.
		collider.size = bounds.extents*2 ;
		Rigidbody body = clone.AddComponent<Rigidbody>() ;
		body.mass = mass ;
		body.drag = drag ;
		body.interpolation = RigidbodyInterpolation.Extrapolate ;
		// attach it to the dying guy
		Rigidbody n = Util.GetNearestRigidbody(transform, clone.transform.position) ;
		if ( n )
		{
			FixedJoint joint = clone.AddComponent<FixedJoint>() ;
			joint.connectedBody = n ;
			// The joint lasts a random 0.25 to 0.5 seconds, after which the clone falls free.
			Destroy (joint, Random.Range(0.25f, 0.5f)) ;
		}
		Scene.EffectsManager.Kill(body, 5) ;
	}

	public void DropWeapon()
	{
		// Only hides the model parts and removes the laser; the inventory and m_weapon are left
		// unchanged.
		ShowWeapon (false) ;
		if (laser != null)
		{
			Visual.DestroyLaser(laser) ;
		}
	}

	public Transform GetMuzzle ( Weapon weapon, int barrel )
	{
		// 0 picks barrel1 and 1 picks barrel2; a missing barrel or any other index returns the
		// character's own transform, e.g. index 1 on a one-handed weapon.
		switch ( barrel )
		{
		case 0:
			return ( m_barrel1 ? m_barrel1.transform : transform ) ;		
		case 1:
			return ( m_barrel2 ? m_barrel2.transform : transform ) ;		
		default:
			return transform ;
		}
	}
}
