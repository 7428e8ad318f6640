/*
 * Cycles the first child light's color around a hue wheel once every seconds, keeping every
 * channel between 0.4 and 1.
 */
using UnityEngine;

public class LightColor : MonoBehaviour {

	public float seconds = 2f;

	/**
	 * internal
	 */
	private Light l;
	private Color c;
	private float t;
	private float min = 0.4f;
	private float invMin = 0.6f;
	
	// Use this for initialization
	void Start () {
		l = GetComponentInChildren<Light>();
		c = l.color;
	}
	
	// Update is called once per frame
	void Update () {
		t += Time.deltaTime;
		// Subtracting rather than resetting to zero keeps the overflow, so the cycle holds its
		// pace when frames are long.
		if(t > seconds) {
			t -= seconds;
		}
		// p picks one of six equal phases; in each, one channel ramps between min and 1 while the
		// others hold. For p = 0.25: red = 0.4 + (1 - 0.5) * 0.6 = 0.7, green 0.4, blue 1.
		float p = t / seconds;
		if(p < 1f / 6f) {
			c.r = 1f;
			c.g = min;
			c.b = min + p * 6f * invMin;
		} else if(p >= 1f / 6f && p < 2f / 6f) {
			c.r = min + (1f - (p - 1f / 6f) * 6f) * invMin;
			c.g = min;
			c.b = 1f;
		} else if(p >= 2f / 6f && p < 3f / 6f) {
			c.r = min;
			c.g = min + (p - 2f / 6f) * 6f * invMin;
			c.b = 1f;
		} else if(p >= 3f / 6f && p < 4f / 6f) {
			c.r = min;
			c.g = 1f;
			c.b = min + (1f - (p - 3f / 6f) * 6f) * invMin;
		} else if(p >= 4f / 6f && p < 5f / 6f) {
			c.r = min + (p - 4f / 6f) * 6f * invMin;
			c.g = 1f;
			c.b = min;
		} else if(p >= 5f / 6f && p < 6f / 6f) {
			c.r = 1f;
			c.g = min + (1f - (p - 5f / 6f) * 6f) * invMin;
			c.b = min;
		}
		l.color = c;
	}
	
}
