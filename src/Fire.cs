/*
 * Flies an object along an arc from its position to a target while facing along the path, and
 * destroys the object when time runs out. Now attaches the component and sets the start, target
 * and duration.
 */
using UnityEngine;

public class Fire : MonoBehaviour {

	public Vector3 target = Vector3.zero;
	public float seconds = 1f;

	/**
	 * internal
	 */
	float maxSeconds;
	float maxHeight;
	Vector3 startPos;

	// Use this for initialization
	void Start () {
		startPos = transform.position;
		maxSeconds = seconds;
		// The arc peaks at 15% of the straight distance, so a 20-unit shot rises 3 units at its
		// midpoint.
		maxHeight = Vector3.Distance(startPos, target) * 0.15f;
	}
	
	// Update is called once per frame
	void Update () {

		seconds -= Time.deltaTime;
		if(seconds <= 0f) {
			GameObject.Destroy(gameObject);
		} else {
			float f = seconds / maxSeconds;
			Vector3 p = Vector3.Lerp(target, startPos, f);
			p.y += maxHeight * Mathf.Sin(f * Mathf.PI);
			transform.position = p;

			// Aims at the point the arc reaches 0.05 seconds later, so the object faces its
			// direction of travel.
			f = (seconds - 0.05f) / maxSeconds;
			p = Vector3.Lerp(target, startPos, f);
			p.y += maxHeight * Mathf.Sin(f * Mathf.PI);
			transform.LookAt(p);
		}
		
	}

	public static Fire Now(GameObject go, Vector3 A, Vector3 B, float seconds) {
		Fire f = go.AddComponent<Fire>();
		go.transform.position = A;
		f.target = B;
		f.seconds = seconds;
		return f;
	}
}
