/*
 * Freezes a victim character for the shock's duration: Start attaches a material to the victim's
 * skinned mesh, Update drives that material's strength and every limb rigidbody's drag from one
 * curve, and OnDestroy detaches the material.
 */
using UnityEngine;

public class CryoShock : CharacterElementalShock {
    SkinnedMeshRenderer _victimRenderer;
    Rigidbody[] _victimLimbs;
    Material _cryoMaterial;

	// Виртуальные функции
	//--------------------
	protected override void OnDestroy()
	{
        // Both are checked because Start can destroy this component before the material is loaded.
        if( _victimRenderer && _cryoMaterial )
        {
            Singleton.visual.RemoveMaterial( _victimRenderer, _cryoMaterial );
        }
	}
	
	protected override void Start() 
	{
		base.Start();

        _victimRenderer = _victim.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        if( !_victimRenderer )
        {
            Destroy( this );
            return;
        }

        _cryoMaterial = Resources.Load("CryoShock", typeof(Material)) as Material;
        _cryoMaterial.name = GetHashCode().ToString();
        Singleton.visual.AddMaterial( _victimRenderer, _cryoMaterial );

        _victimLimbs = _victim.GetComponentsInChildren<Rigidbody>();

        _victim.DisappearanceTimeAtLeast( _duration + 2.0f );
    }

	protected override void Update() {
		base.Update();
        // Strength rises from 0 to 1 at half the duration and falls back to 0, clamped to 0 past
        // the end; drag then runs from 0.1 up to 25.
        float strength = Mathf.Clamp01( Mathf.Sin( (_lifeTime / _duration) * Mathf.PI ) );
        _cryoMaterial.SetFloat("_Strength", strength);

        foreach( Rigidbody currRigidbody in _victimLimbs ) {
            if( currRigidbody ) {
                currRigidbody.drag = (25.0f * strength) + (0.1f * (1.0f - strength));
            }
        }
    }
}
