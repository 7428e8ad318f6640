/*
 * Makes a light flicker by jumping, at random intervals between timerMin and timerMax seconds, to
 * random offsets from its starting color, intensity and range.
 */
using System;
using UnityEngine;

public class FlickerTorch : MonoBehaviour {
	
	public float factorRange = 0.5f;
	public float factorColor = 0.01f;
	public float timerMin = 0.1f;
	public float timerMax = 0.2f;
	
	Color startColor;
	float startIntensity;
	float startRange;
	
	Light l;
	float timer;

	// Use this for initialization
	void Awake () {
		l = light;
		startColor = l.color;
		startIntensity = l.intensity;
		startRange = l.range;
	}

	void Update () {
		if(timer <= Time.time) {
			// timer holds the time of the next change; it starts at 0, so the first frame always
			// flickers.
			timer = Time.time + UnityEngine.Random.value * (timerMax - timerMin) + timerMin;

			float f = factorColor * 0.5f;
			// Each channel gets its own random offset within ±factorColor/2, clamped to 0..1;
			// intensity and range get separate offsets within ±factorRange/2.
			l.color = new Color(Mathf.Clamp01(startColor.r + UnityEngine.Random.value * factorColor - f), Mathf.Clamp01(startColor.g + UnityEngine.Random.value * factorColor - f), Mathf.Clamp01(startColor.b + UnityEngine.Random.value * factorColor - f), 1f);

			f = factorRange * 0.5f;
			l.intensity = startIntensity + UnityEngine.Random.value * factorRange - f;
			l.range = startRange + UnityEngine.Random.value * factorRange - f;
		}
	}
}
