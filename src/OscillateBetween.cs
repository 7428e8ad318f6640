using System;
using UnityEngine;

public class OscillateBetween : MonoBehaviour {

	Vector3 start;
	public Vector3 target;
	public float seconds;
	private float maxSeconds;

	// Use this for initialization
	void Start () {
		start = transform.localPosition;
		maxSeconds = seconds;
		// Random start phase so several instances do not move in sync.
		seconds = UnityEngine.Random.value * maxSeconds;
	}
	
	// Update is called once per frame
	void Update () {
		seconds += Time.deltaTime;
		// f swings between 0 and 1 and back once every maxSeconds, so the sine argument runs up to
		// 2 PI before wrapping.
		float f = 0.5f + Mathf.Sin(2f * Mathf.PI * (seconds / maxSeconds)) * 0.5f;
		Vector3 p = Vector3.Lerp(target, start, f);
		transform.localPosition = p;
		if(seconds >= maxSeconds) {
			seconds -= maxSeconds;
		}
	}
}
