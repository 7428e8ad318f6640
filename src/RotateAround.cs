using UnityEngine;

public class RotateAround : MonoBehaviour {

	Transform t;
	
	// Use this for initialization
	void Start () {
		t = transform;
	}
	
	// Update is called once per frame
	void Update () {
		t.Rotate(0f, Time.deltaTime * 30f, 0f);
		// Object removes itself once the game-won state passes 1.
		if(GUIMgr.i.gameWon > 1) {
			GameObject.Destroy(gameObject);
		}
	}
}
