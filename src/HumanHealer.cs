/*
 * Heals the Character on this object by HealthToHeal, spread evenly over Duration and capped at
 * healthTotal, then removes itself and its particle effect. A non-Player character gets the whole
 * amount at once in Start.
 */
using UnityEngine;

public class HumanHealer : MonoBehaviour
{
	public float HealthToHeal = 100.0f;
	public float Duration = 1.0f;
	public ParticleSystem HealEffect;
	private Character ch;
	private float toHeal, duration;
	private ParticleSystem effect;
	
	private void Start ()
	{
		ch = GetComponent<Character>();
		toHeal = HealthToHeal;
		duration = Duration;
		if (HealEffect != null){
			effect = Instantiate(HealEffect) as ParticleSystem;
			effect.transform.parent = transform;
			effect.transform.localPosition = Vector3.zero;
		}

		if (!(ch is Player)){
			Done ();
		}
	}

	private void Update ()
	{
		// Heals 100 over 1 s at 0.02 s frames as 2 per frame, with each step capped by what
		// remains of toHeal.
		float rate = HealthToHeal * Time.deltaTime / Duration;
		rate = Mathf.Min(rate, toHeal);
		toHeal -= rate;
		ch.health = Mathf.Min(ch.healthTotal, ch.health + rate);
		duration -= Time.deltaTime;
		if (duration <= 0.0f){
			Done ();
		}
	}

	private void Done ()
	{
		// Adds whatever is still owed so the total reaches HealthToHeal, capped at healthTotal.
		ch.health = Mathf.Min(ch.healthTotal, ch.health + toHeal);
		if (effect != null){
			Destroy (effect.gameObject);
		}
		Destroy (this);
	}
}
