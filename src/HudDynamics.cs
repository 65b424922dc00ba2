/*
 * Moves listed HUD transforms away from their rest positions each frame to add an explosion shake,
 * a lag behind camera rotation and an appear slide-in. Shake and slide push each object along its
 * fixed direction from the screen centre. PlayDamage and PlayAppear start them.
 */
using UnityEngine;
using System.Collections.Generic;

public class HudDynamics : HudComponent
{
	public	Transform[]		dynamicObjects;
	public	float			explosionMaxShift               = 100;
	public	float			explosionDuration               = 1.0f;
	public	float			explosionPercentAfterCanRestart = 0.23f;
	public	AnimationCurve	explosionCurve;
	public	float			intertiaFactor      = 1.0f;
	public	float			intertiaDamping     = 10.0f;
	public	float			appearDuration      = 3;
	public	float			appearDelay         = 3;
	List<DynamicObject>     _objects            = new List<DynamicObject>( 8 );
	float					_explosionFactor;
	float					_explosionTime;
	Vector2					_rotationSpeedSmoothed = Vector2.zero;
	CountdownTimer			_appearTimer = new CountdownTimer();

	public Vector2 intertiaShift						{ get; set; }

	void Start()
	{
		foreach ( Transform t in dynamicObjects )
			AddDynamicObject( t );
	}

	public void AddDynamicObject( Transform t )
	{
		DynamicObject o;
		o.obj      = t;
		o.localPos = t.localPosition;
		// The direction from the viewport centre is measured once here, from the object's position
		// on the UI camera.
		Vector3 dirFromCenter = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint( t.position ) - new Vector3( 0.5f, 0.5f, 0 );
		dirFromCenter.z = 0;
		o.dirFromCenter = dirFromCenter.normalized;
		_objects.Add( o );
	}

	Vector3 GetExplosionShift( DynamicObject o )
	{
		float magnitude = explosionCurve.Evaluate( _explosionTime / explosionDuration ) * _explosionFactor * explosionMaxShift;
		return o.dirFromCenter * magnitude;
	}

	Vector3 GetAppearAnimationShift( DynamicObject o )
	{
		float t               = Mathf.Clamp01( ( _appearTimer.PastTime() - appearDelay ) / appearDuration );
		// During appearDelay t is 0, so objects sit 300 units outward; they then ease in over
		// appearDuration.
		float shiftMagnitude  = ( 1.0f - Interpolators.expOut( t ) ) * 300;
		return o.dirFromCenter * shiftMagnitude;
	}
 
	Vector3 GetIntertiaShift( DynamicObject o )
	{
		return new Vector3( -_rotationSpeedSmoothed.y * intertiaFactor, _rotationSpeedSmoothed.x * intertiaFactor, 0 );
	}

	void Update()
	{
		if ( Singleton.quality.simplifiedHudUI )
			return;

		_explosionTime += Time.deltaTime;
		// Camera rotation speed is capped at 180 and smoothed, and a disabled camera lets the lag
		// settle back to zero.
		_rotationSpeedSmoothed = Vector2.Lerp( _rotationSpeedSmoothed, Scene.Camera.enabled ? Vector2.ClampMagnitude(Scene.Camera.currentRotationSpeed, 180) : Vector2.zero, Time.deltaTime * intertiaDamping );
		for ( int i = 0 ; i != _objects.Count ; ++i )
		{
			DynamicObject o = _objects[i];
			o.obj.localPosition = o.localPos + GetExplosionShift( o ) + GetIntertiaShift( o );
			if ( _appearTimer.IsRunning() )
				o.obj.localPosition += GetAppearAnimationShift( o );
		}
	}

	public void PlayDamage( float factor )
	{
		// A new hit restarts the shake only after 23% of the duration has passed (0.23 s with the
		// defaults), or if it is more than 1.5 times stronger, e.g. 0.4 over a running 0.2.
		if ( _explosionTime > explosionDuration * explosionPercentAfterCanRestart || factor > _explosionFactor * 1.5f )
		{
			_explosionFactor = factor;
			_explosionTime   = 0;
		}
	}

	public void PlayAppear()
	{
		_appearTimer.Run( appearDuration + appearDelay );
	}

	struct DynamicObject
	{
		public Transform	obj;
		public Vector3		localPos;
		public Vector3		dirFromCenter;
	}
}
