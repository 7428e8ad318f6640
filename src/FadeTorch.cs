/*
 * Makes a light pulse smoothly: a sine of time shifts its color channels and, by a separate
 * factor, its intensity and range around their starting values.
 */
using System;
using UnityEngine;

public class FadeTorch : MonoBehaviour {

	public float speedRandomness;
	
	public float factorRange = 0.5f;
	public float factorColor = 0.01f;
	
	Color startColor;
	float startIntensity;
	float startRange;
	
	public float speed = 0.5f;
	
	Light l;
	float timer;

	// Use this for initialization
	void Awake () {
		l = light;
		startColor = l.color;
		startIntensity = l.intensity;
		startRange = l.range;
		// Each torch's speed is offset by a random amount within ±speedRandomness/2, so torches
		// pulse at differing rates.
		speed += UnityEngine.Random.value * speedRandomness - speedRandomness * 0.5f;
	}

	void Update () {

		float p = Mathf.Sin(Time.time * speed);
		// Each color channel swings by at most ±factorColor/2 and is clamped to 0..1.
		float f = p * factorColor * 0.5f;
		l.color = new Color(Mathf.Clamp01(startColor.r + f), Mathf.Clamp01(startColor.g + f), Mathf.Clamp01(startColor.b + f), 1f);

		f = p * factorRange * 0.5f;
		l.intensity = startIntensity + f;
		l.range = startRange + f;
		
	}
}
