/*
 * Shows floating text that starts at a world position and rises up to maxHeight, scaled by camera
 * zoom, over its lifetime. It fades during the second half and destroys its object when the time
 * runs out.
 */
using UnityEngine;

public class ShortMessage : MonoBehaviour {

  public float offset;
  public float seconds = 1;
  public Vector3 position = Vector3.zero;
  public float maxHeight = 1;
  public string content = string.Empty;

  public GUIText text;
  public Material material;
  Color color;

  float maxSecondsInverse = 1;
  bool init = true;

  void Awake(){
    text = guiText;
    material = text.material;
    content = text.text;
    // The text is blanked until the first Update has placed it, so it does not appear for a frame
    // at the wrong spot.
    text.text = string.Empty;
  }

  void Start(){
    // The inverse is computed once, so the starting seconds value is the full lifetime; 0 would
    // make it infinite.
    maxSecondsInverse = 1 / seconds;
    color = material.color;
    if(GUIMgr.i.enabled) GUIMgr.i.FrontShortMessage(this);
  }

  void Update(){
    seconds -= Time.deltaTime;
    if(seconds <= 0) Destroy(gameObject);
    float ratio = seconds * maxSecondsInverse;
    // ratio falls from 1 to 0, and below 0.5 the alpha falls linearly: ratio 0.25 gives alpha 0.5.
    if(ratio < 0.5f) color.a = ratio * 2;
    material.color = color;
    float zoomFac = GameSave.data.cameraZoomFactor * GameMgr.i.camZoomInverseFactor;
    Vector3 screenPoint = GameMgr.i.camMain.WorldToScreenPoint(position + new Vector3(0, maxHeight * (1-ratio) * zoomFac, 0));
    // A point behind the camera (z not positive) puts the text at x -1000, off screen. offset is
    // scaled by the screen width relative to 480 pixels.
    text.pixelOffset = new Vector2(screenPoint.z > 0 ? screenPoint.x + offset * Screen.width/480 : -1000, screenPoint.y);
    if(init){ text.text = content; init = false; }
  }
}
