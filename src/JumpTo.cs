/*
 * Moves an object in a hop toward a target, or hops it in place, while turning it horizontally to
 * face the target, then removes the component. Now adds the component, or for durations under 0.02
 * seconds only snaps the facing and, unless onPlace, the position.
 */
using UnityEngine;

public class JumpTo : MonoBehaviour {

	public bool onPlace = false;
	public Vector3 target = Vector3.zero;
	public float seconds = 1f;

	/**
	 * internal
	 */
	float maxSeconds;
	float maxHeight;
	Vector3 startPos;
	Quaternion startRot;
	Quaternion targetRot;

	// Use this for initialization
	void Start () {
		startPos = transform.position;
		maxSeconds = seconds;
		// The hop peaks at half the distance to the target even with onPlace, so a target 4 units
		// away gives a 2-unit hop in place.
		maxHeight = Vector3.Distance(startPos, target) * 0.5f;
		startRot = transform.rotation;
		// Facing ignores height, because the target is flattened to the start's y.
		targetRot = Quaternion.LookRotation((new Vector3(target.x, startPos.y, target.z) - startPos).normalized, Vector3.up);
	}
	
	// Update is called once per frame
	void Update () {

		seconds -= Time.deltaTime;
		if(seconds <= 0f) {
			// The last frame snaps exactly to the end pose; Destroy(this) removes only this
			// component, not the object.
			transform.position = onPlace ? startPos : target;
			transform.rotation = targetRot;
			GameObject.Destroy(this);
		} else {
			float f = seconds / maxSeconds;
			Vector3 p = onPlace ? startPos : Vector3.Lerp(target, startPos, f);
			p.y += maxHeight * Mathf.Sin(f * Mathf.PI);
			transform.position = p;
			// f falls from 1 to 0, so the rotation moves from startRot to targetRot as time
			// passes.
			transform.rotation = Quaternion.Lerp(targetRot, startRot, f);
		}
		
	}

	public static void Now(GameObject go, Vector3 target, float seconds, bool onPlace) {
		if(seconds >= 0.02f) {
			JumpTo j = go.AddComponent<JumpTo>();
			j.target = target;
			j.seconds = seconds;
			j.onPlace = onPlace;
		} else {
			go.transform.rotation = Quaternion.LookRotation((new Vector3(target.x, go.transform.position.y, target.z) - go.transform.position).normalized, Vector3.up);
			if(!onPlace) {
				go.transform.position = target;
			}
		}
	}
}
