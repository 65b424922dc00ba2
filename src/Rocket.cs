/*
 * Moves a rocket by setting its transform toward a target function, adding a seeded wobble, and
 * explodes it on close approach, on losing ground for too long, or on collision. Start fills in
 * missing data, target and damage, then estimates the flight time. Update uses lifetime divided by
 * that estimate to sample the wobble and turn-rate curves. Explode deals area damage, spawns the
 * effect and sound, shakes the camera and destroys the rocket.
 */
using UnityEngine;
using System;
using System.Linq;

public class Rocket : MonoBehaviourExt {
    public LauncherData	data		{ get;  set; }
    public Character 	source		{ get;	set; }
    public Func<Vector3>	target		{ get;  set; }
    public float        damage      { get; set; }
	
    public AnimationCurve		randomRatioFromTime;
    public AnimationCurve		rotationSpeedFromTime;
	
	
    public float randomRotationSpeed    = 40.0f;
    public float acceleration           = 5.0f;
    public float maxSpeed               = 7.0f;

    Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Per-rocket random value in [0, 1000). Its fraction (seed % 1) scales speed and spin, and
    /// seed % 2 picks the spin direction.
    /// </summary>
    float seed;

	float _missingTime;
    float    _expectedTime;
    float    _bestRange = float.MaxValue;
    float    _lifeTime;
   
	void Awake () {
        seed = Util.Range(0f, 1000f);
	}

    void Start() {
        if (data == null)
            data = Util.RandomFrom(Singleton.data.weapons.Values.OfType<LauncherData>());
        
        GameObject go = Util.FindChildInHierarchy(this, "Nozzle");

        Util.AttachInstantiated(go, "FlashEffect");
        Util.AttachInstantiated(go, "FireStretchEffect");
        Util.AttachInstantiated(go, "SmokeLightEffect");

        if (target == null)
            target = () => Scene.Player.Center();
        if (damage == 0.0f)
            damage = data.damage;

        velocity = transform.forward * 1.0f;

        float v0 = 1f;
        float a = this.acceleration;

        var targetPos = this.target();
        float d = Vector3.Distance(transform.position, targetPos);
        
        // Solves d = v0·t + a·t²/2 for t. Example: v0 = 1, a = 5, d = 10 gives sqrt(101) ≈ 10.05
        // and t ≈ 9.05 / 5 ≈ 1.81 s.
        float root = (float) -v0 + Mathf.Sqrt(Mathf.Pow(v0, 2) + 2 * a * d);
        _expectedTime = root / a;
    }
	
	// Update is called once per frame
	void Update () {
        float dt = Time.deltaTime;
        
        float d = Vector3.Distance(transform.position, target());
        // The ratio is taken before _lifeTime grows and is clamped, so both curves are sampled
        // from 0 up to 1 at the expected arrival time and stay at 1 afterward.
        float timeRatio = Mathf.Clamp01(_lifeTime / _expectedTime);
        
        _lifeTime += dt;
        
        // With maxSpeed 7 the speed ranges from 7 to 9.1, and the spin from 4000 to 7200 deg/s
        // times the seed fraction factor.
        float nextSpeed = maxSpeed * (1f + (seed % 1f) * 0.3f);
        float angularVel = randomRotationSpeed * 100 * (1f + (seed % 1f) * 0.8f);
        
        Vector3 targetDirection = target() - transform.position;
        targetDirection = targetDirection.normalized;
        
        Debug.DrawRay(transform.position, targetDirection);
        
        float signSeed = Time.time + seed;
        // Rockets whose seed % 2 is at most 1 spin one way and the rest spin the other, so wobbles
        // differ within a volley.
        signSeed *= (seed % 2f <= 1f) ? 1 : -1;
        
        float curveEvaluated = randomRatioFromTime.Evaluate(timeRatio);
        // The offset stays perpendicular to the target direction, circles around it over time, and
        // is scaled by the curve value for this point of the flight.
        Vector3 randomOffset = curveEvaluated * (Quaternion.AngleAxis(signSeed * angularVel, targetDirection) * transform.right);
        
        float v = Mathf.MoveTowards(velocity.magnitude, nextSpeed , dt * acceleration);
        // The heading turns toward the wobbled target at most the curve's value in degrees per
        // second, converted to radians for this frame; speed eases toward nextSpeed separately.
        targetDirection = Vector3.RotateTowards(velocity.normalized, (targetDirection + randomOffset).normalized, rotationSpeedFromTime.Evaluate(timeRatio) * Mathf.Deg2Rad * dt, 1f);
        velocity = targetDirection * v;
        
        
        transform.position += velocity * dt;
        transform.forward = velocity;

        // Counts the time spent farther away than the best distance so far and resets to 0
        // whenever the rocket is not receding.
        _missingTime = d > _bestRange ? _missingTime + dt : 0.0f;

        if (_missingTime > 1.5f) {
            Explode();
        }

        // These checks compare against the best distance from earlier frames, because _bestRange
        // is updated only after them.
        if (d < 0.1f || (d > _bestRange && d <= 1.0f)) {
             Explode();
        }
        
        _bestRange = Mathf.Min(d, _bestRange);
	}

    void OnDestroy() {
    }

    void Explode() {
        Util.ExplosionDealsDamage(damage, 0f, 0f, transform.position, data.radius, data.innerRadius, source, null, 20, c => true, null);
        
        if (data.explosionEffect != string.Empty) {
            GameObject neweffect = GameObject.Instantiate(UnityEngine.Resources.Load(data.explosionEffect),
                                                          transform.position, Quaternion.identity) as GameObject;

            // The callback given to Charge destroys the effect's object.
            neweffect.AddComponent<MiniScript>().Charge(3.0f, null, null, null,
                                delegate(MiniScript s) {
                                    GameObject.Destroy(s.gameObject);
                                });
        }
        if (data.explosionSound != string.Empty) {
            var audio = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(data.explosionSound);
            audio.Play(transform.position);
            audio.Dispose();
        }
        
        Scene.Camera.OnExplosion(transform.position, 0.5f);
        
        Destroy(gameObject);
    }

    void OnCollisionEnter(Collision collision) {
		Character character = Util.FindComponentUpwards<Character>(collision.gameObject);
		// Hits on the firing character or on another rocket do not detonate it.
		if (character == source)
			return;	
        if (collision.gameObject.GetComponent<Rocket>() != null)
            return;
        Explode();
    }
}
