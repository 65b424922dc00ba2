/*
 * Steers an already fired projectile toward the enemy closest to its heading on each physics step,
 * then always hands over to the base projectile's FixedUpdate. Steering runs only while
 * GuidanceEnabled is set, Active is true and LifeTime exceeds GuidanceTimeout. Each step it scans
 * Scene.Enemies for the best aim point within the bearing cone and turns the transform toward it,
 * limited by an angular speed in degrees per second. It can then bend the rigidbody velocity
 * toward the new forward direction. The aim height is drawn once per projectile in Awake.
 */
using UnityEngine;

public class GuidedProjectile : AbstractProjectile {
    // Timeout in seconds of guidance start after shooting
    public float				GuidanceTimeout		= 0.0f;
    public float				GuidancePrecisionOverRealism = 0.0f;
    public bool					GuidanceUseDynamicAngularVel = false;
	public bool					GuidanceEnabled		= true;
    /// <summary>
    /// Cosine threshold, because the bearing is a dot product of unit vectors: 0.707 is about cos
    /// 45°, so only enemies within roughly 45° of forward are candidates.
    /// </summary>
    public float                GuidanceBearing		= 0.707f;
    public float                GuidanceAngularVel  = 90.0f;
    public float                GuidanceToHeadChance  = 50.0f;
    /// <summary>
    /// Fraction passed to Character.PartialHeight to pick the aim point; Awake replaces it with a
    /// draw from Util.Range(0.5f, 0.75f).
    /// </summary>
    protected float _guidanceToPartialHeight = 0.5f;
    
    protected override void Awake() {
        _guidanceToPartialHeight = Util.Range(0.5f, 0.75f);
        
        base.Awake();
    }
    protected Vector3 GetTargetPosition(Character enemy) {
        return enemy.PartialHeight(_guidanceToPartialHeight);
    }
    protected override void FixedUpdate() {
        if(GuidanceEnabled)
        if (Active && LifeTime > GuidanceTimeout) {
            Character enemy = null;
            // Starting at the threshold means an enemy must beat GuidanceBearing to be chosen; if
            // none does, enemy stays null and no turn happens this step.
            float bestBearing = GuidanceBearing;
            Vector3 bestDir = transform.forward;
            
            foreach(Character c in Scene.Enemies) {
                if (!c) continue;
                
                Vector3 enemyTgt = GetTargetPosition(c);
                Vector3 dir = (enemyTgt - transform.position).normalized;
                // Dot of two unit vectors is the cosine of the angle between them, so a larger
                // value means more nearly straight ahead.
                var bearing = Vector3.Dot(dir, transform.forward);
            
                if (bearing > bestBearing) {
                    // Take the best guy
                    enemy = c;
                    bestBearing = bearing;
                    bestDir = dir;
                }
            }

            // Turn towards this guy if inside field of view
            if (enemy) {
                float currentMaxAngularVelocity = GuidanceAngularVel;
                if (GuidanceUseDynamicAngularVel) {
                    float dynAngularVelMinDist = 0.0f;
                    float dynAngularVelMaxAngularVelocity = 1440.0f;
                    // The far end of the ramp equals the current speed, so the ramp covers one
                    // second of flight. Example: speed 20, distance 5 gives a ratio of 0.25 and
                    // 1440*0.75 + 90*0.25 = 1102.5 deg/s.
                    float dynAngularVelMaxDist = this.rigidbody.velocity.magnitude;
                    float dynAngularVelMinAngularVelocity = GuidanceAngularVel;
            
                    float dist = (GetTargetPosition(enemy) - transform.position).magnitude;
                    dist = Mathf.Clamp01((dist - dynAngularVelMinDist) / (dynAngularVelMaxDist - dynAngularVelMinDist));
                    
                    // Near: dynAngularVelMaxAngularVelocity, Far: dynAngularVelMinAngularVelocity
                    currentMaxAngularVelocity = dynAngularVelMaxAngularVelocity * (1.0f - dist) + dynAngularVelMinAngularVelocity * (dist);
                }
                    
                Vector3 rotateAxis = Vector3.Cross(transform.forward, bestDir);
                float angleLeftToRotate = Firearm.GetAngle(transform.forward, bestDir, rotateAxis);
                // One step's turn. Example: 90 deg/s with a fixedDeltaTime of 0.02 gives 1.8°,
                // signed toward the target.
                float rotateAngle = Mathf.Sign(angleLeftToRotate) * currentMaxAngularVelocity * Time.fixedDeltaTime;
                // Clamps the step to the remaining angle so the nose does not swing past the aim
                // point.
                if (Mathf.Abs(rotateAngle) > Mathf.Abs(angleLeftToRotate)) {
                    // Rotate during this FixedUpdate to face it directly
                    rotateAngle = angleLeftToRotate;
                }
                
                transform.Rotate(rotateAxis, rotateAngle, Space.World);

                if (GuidancePrecisionOverRealism > 0.0f) {
                    // Hack: We want to fly directly forward without slipping
                    Vector3 v = (rigidbody.velocity.normalized * (1.0f - GuidancePrecisionOverRealism) + transform.forward * GuidancePrecisionOverRealism).normalized;
                    rigidbody.velocity = v * rigidbody.velocity.magnitude;
                }
            }
        }

        base.FixedUpdate();
    }
    
    /// <summary>
    /// Empty virtual hook that subclasses may override with the object and point being shot at.
    /// </summary>
    virtual public void InitiateGuidance(GameObject shootingToObject, Vector3 shootingTo) {
    }
}
