/*
 * Runs the game loop for a card-based dungeon: it starts and restarts runs, advances dungeon
 * levels, lays down each newly opened card with its story content, decorations, items and
 * creatures, and drives the touch camera, on-screen text, bars and buttons, music and saved
 * options. A single instance stores itself in the static field i in Awake, and Start builds the
 * camera pivot, loads options and creates the on-screen elements, so later methods depend on both
 * having run. StartGame and ExtentLevel hand their timed work to coroutines that wait for card
 * animations and the drop sound before placing content. Persistent state lives in GameSave.data,
 * which is read and written throughout and saved after each step. Update returns early while
 * GUIMgr.i is enabled; otherwise it runs the hint and death timers and then CameraControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class GameMgr : MonoBehaviour
{
	#region BASIC

	/// <summary>
	/// Set in Awake to the running instance; Start and InitMusic read the zoom and version fields
	/// through it, and a second instance would overwrite it in its own Awake.
	/// </summary>
	public static GameMgr i;

	// -------------------------
	// Variables
	// -------------------------

	// Private

	private bool gameStarted = false;
	/// <summary>
	/// Checked first by InitMusic; while false, InitMusic returns before touching musicChosen or
	/// musicActive.
	/// </summary>
	private bool music = true;
	/// <summary>
	/// Seconds before the first torch hint on dungeon 1; Update counts it down only while the hero
	/// carries an unlit light source, then resets it to a value from 10 to 20 seconds.
	/// </summary>
	private float helpTextCounter = 30.0f;

	// Inspector

	public Version version;
	/// <summary>
	/// Copied into GameSave.data.dungeonCards at the start of each level, and also the divisor of
	/// the story-card probability in ExtentLevelCR.
	/// </summary>
	public int startNumberOfCards = 20;
	/// <summary>
	/// Set in Start to 1.25 / (camMaxZoom - camMinZoom), using the limits before any
	/// GUIMgr.i.isIPad scaling; with the defaults 2.5 and 20 it is 1.25 / 17.5, about 0.071.
	/// </summary>
	[NonSerialized] public float camZoomInverseFactor;

	/// <summary>
	/// Pivot that the main camera is parented to: moving it pans, turning its y angle orbits, and
	/// the camera's local offset along camLookAtVec sets the zoom distance.
	/// </summary>
	private Transform camDummy;

	// Public

	[NonSerialized] public Camera camMain;	// the main camera; public for CreatureMgr;
	public string versionName = string.Empty;	// used for Version Info on the About Menu
	/// <summary>
	/// Bounds for GameSave.data.cameraZoomFactor used by the pinch zoom; Start multiplies them by 2
	/// and 1.75 when GUIMgr.i.isIPad is set.
	/// </summary>
	public float camMinZoom = 2.5f;
	public float camMaxZoom = 20.0f;
	/// <summary>
	/// Direction from the pivot to the camera; Start normalizes it, so the camera sits exactly
	/// cameraZoomFactor units from the pivot.
	/// </summary>
	public Vector3 camLookAtVec = new Vector3(0.0f, 1.0f, -1.0f);
	[NonSerialized] public Creature mainCharacter;		// the main character
	/// <summary>
	/// Seconds since the hero became null outside level setup; Update calls GUIMgr.i.Die once it
	/// passes 4, and InitGame resets it.
	/// </summary>
	[NonSerialized] public float deathTime = 0.0f;
	private float rotationSpeed;

	// Music & Options

	public AudioSource musicAudioSource;
	public AudioClip[] songs;
	/// <summary>
	/// Volume per song, indexed like songs; InitMusic fades to the entry with the same index as the
	/// clip it plays.
	/// </summary>
	public float[] songsVolume;
	public GameSave gameSave;
	[NonSerialized] public int creaturesFastMode;
	[NonSerialized] public bool musicActive;
	[NonSerialized] public int musicChosen;
	[NonSerialized] public bool soundActive = true;
	public Color heroColor = new Color(1.0f, 0.62352943f, 0.0f);

	// Fake GUI

	private Transform fakeGUI;
	public GUIText fakeGUItext;
	public GUITexture fakeGUItexture;
	public GUIText fakeGUImessage;
	public Transform fakeGUIbuttonCameraMove;
	public Transform fakeGUIbuttonCameraRotate;
	public Transform fakeGUIbuttonCameraFocus;
	private Texture fakeGUIbuttonCameraFocusNormalTexture;
	public Texture fakeGUIbuttonCameraFocusHoverTexture;
	private Vector3 fakeGUIbuttonCameraMoveStartPos;
	private Vector3 fakeGUIbuttonCameraMoveStartScale;
	private Vector3 fakeGUIbuttonCameraRotateStartPos;
	private Vector3 fakeGUIbuttonCameraRotateStartScale;
	private DeviceOrientation currentOrientation;
	private GUIText fakeGUIinfoText;
	private GUIText fakeGUInameText;
	private Vector3 fakeGUInameTextOriginalPos;
	private GUITexture fakeGUIhealthBar;
	private GUITexture fakeGUImanaBar;
	private int currentResolutionWidth;
	private int currentResolutionHeight;
	[NonSerialized] public string nameText = string.Empty;

	// Touch Input

	private float[] cameraMoveStartPos;
	private float[] cameraRotateStartPos;
	/// <summary>
	/// Per-finger flags, indexed directly by touch fingerId, that are true while that finger is
	/// held by an on-screen camera control.
	/// </summary>
	[NonSerialized] public bool[] mouseOverGUI = new bool[5];
	/// <summary>
	/// Requests to clear the matching mouseOverGUI flag; CameraControl clears both at the start of
	/// its next call, so a finger that just lifted still counts as over the GUI for the rest of
	/// that frame.
	/// </summary>
	[NonSerialized] public bool[] mouseOverGUITurnOff = new bool[5];
	/// <summary>
	/// Finger ids owning the move, rotate and focus controls; -1 means no finger.
	/// </summary>
	private int cameraMoveTouchId = -1;
	private int cameraRotateTouchId = -1;
	private int[] cameraZoomTouchIds = new int[] { -1, -1 };
	/// <summary>
	/// Pixel distance between the pinch fingers in the previous frame, or -1 when no full pinch was
	/// active, so the first frame of a pinch only records a distance instead of zooming.
	/// </summary>
	private float cameraZoomOldDistance = -1f;
	private int cameraFocusTouchId = -1;

	// -------------------------
	// Functions
	// -------------------------

	private void AdjustOrientation()
	{
		// Only the two landscape device orientations change the screen; portrait, face up, face
		// down and unknown keep the current one. Autorotation is switched off afterwards, so the
		// screen turns only through this method, which Update calls whenever
		// Input.deviceOrientation differs from the stored value.
		currentOrientation = Input.deviceOrientation;
		switch (currentOrientation)
		{
			case DeviceOrientation.LandscapeLeft:
				if(Screen.orientation != ScreenOrientation.LandscapeLeft)
				{
					Screen.orientation = ScreenOrientation.LandscapeLeft;
				}
				break;
			case DeviceOrientation.LandscapeRight:
				if(Screen.orientation != ScreenOrientation.LandscapeRight) {
					Screen.orientation = ScreenOrientation.LandscapeRight;
				}
				break;
			default:	// don't rotate the screen!
				break;
		}

		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
	}

	private void Awake()
	{
		// Must run before other objects use GameMgr.i; Start itself reads the zoom limits through
		// i.
		i = this;

		// SaveData
		gameSave = new GameSave();

		// A free version has only track 1, so that is its default. LoadOptions in Start overrides it.
		if(version != Version.Full)
		{
			musicChosen = 1;	// track 1 is standard!
		}

		AdjustOrientation();
	}

	private void Start()
	{
		// Needs a camera tagged as main; it is reparented under a newly created pivot object.
		camMain = Camera.main;
		camDummy = new GameObject("Camera Dummy").transform;

		camLookAtVec.Normalize();
		camMain.transform.parent = camDummy;
		camZoomInverseFactor = 1.25f * (1.0f / (i.camMaxZoom - i.camMinZoom));
		iTween.MoveFrom(gameObject, Vector3.up, 0.5f);

		// The limits are widened after camZoomInverseFactor is computed, so that factor stays
		// based on the unscaled limits.
		if(GUIMgr.i.isIPad)
		{
			camMinZoom *= 2.0f;
			camMaxZoom *= 1.75f;
		}

		rotationSpeed = 1.6f;       // arbitrary value

		// LoadOptions overrides the musicChosen default set in Awake; FakeGUI_Init creates the
		// texts and bars that the later FakeGUI update calls write to.
		LoadOptions();
		FakeGUI_Init();

		GUIMgr.i.Enable(true);
		AdjustOrientation();
	}

	private void InitGame()
	{
		// Resets per-run GUI state and the death timer; StartGame and ReloadData both call it, so
		// a loaded game also starts with the inventory at position 0 and no item selected.
		GUIMgr.i.inventoryPosition = 0;
		deathTime = 0.0f;
		GUIMgr.i.currentText = string.Empty;
		GUIMgr.i.selectedItem = null;
	}

	#endregion

	#region MUSIC

	public void DisableMusic()
	{
		StopMusic();
		musicActive = false;
	}

	public void StopMusic()
	{
		// Only fades the volume to zero over 0.8 seconds through iTween; the clip is not stopped,
		// and nothing happens when music is inactive, has no clip or is not playing.
		if(musicActive)
		{
			if(musicAudioSource.clip != null)
			{
				if(musicAudioSource.isPlaying)
				{
					iTween.AudioTo(musicAudioSource.gameObject, iTween.Hash("volume", 0.0f, "time", 0.8f));
				}
			}
		}
	}

	public void InitMusic(int choose)
	{
		if(!music) {
			return;
		}
		// Stored before the songs check, so the choice is kept even with an empty songs array; 0
		// means a random song on each call, any other value is a one-based track number.
		musicChosen = choose;

		if(songs != null && songs.Length > 0)
		{
			// Example: musicChosen 0 with five songs picks an index from 0 to 4; musicChosen 3
			// gives index 2.
			choose = (musicChosen == 0) ? UnityEngine.Random.Range(0, songs.Length) : musicChosen - 1;
			
			// A free version always plays the first song, whatever was chosen. The
			// volume below uses the same index, so songsVolume must be at least as long as songs.
			musicAudioSource.clip = songs[((i.version != Version.Full) ? 0 : choose)];
			musicAudioSource.Play();
			// The fade runs over one second from whatever volume the source has, such as zero
			// after StopMusic.
			iTween.AudioTo(musicAudioSource.gameObject, iTween.Hash("volume", songsVolume[((i.version != Version.Full) ? 0 : choose)], "time", 1.0f));
		}

		// Set even when there are no songs, so SaveOptions still records music as on.
		musicActive = true;
	}

	#endregion

	#region FAKE GUI

	/// <summary>
	/// 	Creates a short message, i.e., the damage points*.
	/// </summary>
	public ShortMessage CreateShortMessage(string text, Vector3 startPos, float seconds)
	{
		// Clones the message template, which FakeGUI_Init leaves inactive at zero position and
		// scale, and activates only the clone. The returned ShortMessage holds the start position,
		// seconds, a height limit of 0.75 and the text; callers may set more fields, as
		// LevelMessageInvoke does with offset.
		GameObject go = (GameObject)Instantiate(fakeGUImessage.gameObject);
		Helpers.SetActive(go, true, false);
		go.name = "Message " + text;
		ShortMessage m = go.AddComponent<ShortMessage>();
		m.position = startPos;
		m.seconds = seconds;
		m.maxHeight = 0.75f;
		m.content = text;

		return m;
	}

	/// <summary>
	/// 	Resizes the text.
	/// </summary>
	public void FakeGUI_TextResize()
	{
		// Returns early until FakeGUI_Init has created both texts. Each text takes the font size
		// of the template it was cloned from: fakeGUItext for the info text, fakeGUImessage for
		// the name text.
		if(fakeGUIinfoText == null || fakeGUInameText == null) {
			return;
		}

		fakeGUIinfoText.fontSize = fakeGUItext.fontSize;
		fakeGUInameText.fontSize = fakeGUImessage.fontSize;
		// The name text moves down as the font grows. Example: size 50 gives y = 0.925 - 0.04 =
		// 0.885.
		fakeGUInameText.transform.position = new Vector3(0.012f, 0.925f - 0.04f * (fakeGUIinfoText.fontSize/50.0f), 0.1f);
	}

	/// <summary>
	/// 	Initializes the Fake GUI.
	/// </summary>
	private void FakeGUI_Init()
	{
		// The templates are hidden first and then cloned, each clone activated and parented under
		// one new root object. Positions are normalized screen coordinates from 0 to 1 measured
		// from the bottom left, with z only ordering the layers.
		Helpers.SetActive(fakeGUItext.gameObject, false, false);
		Helpers.SetActive(fakeGUItexture.gameObject, false, false);
		fakeGUI = new GameObject("_ FAKE GUI").transform;

		// the info text
		fakeGUIinfoText = (GUIText)(Instantiate(fakeGUItext));
		Helpers.SetActive(fakeGUIinfoText.gameObject, true, false);
		fakeGUIinfoText.name = "Info Text";
		fakeGUIinfoText.transform.parent = fakeGUI;
		fakeGUIinfoText.transform.position = new Vector3(0.012f, 0.975f, 0.1f);

		// the name text
		fakeGUInameText = (GUIText)(Instantiate(fakeGUImessage));
		Helpers.SetActive(fakeGUInameText.gameObject, true, false);
		fakeGUInameText.name = "Name Text";
		fakeGUInameText.transform.parent = fakeGUI;
		// The original name position is kept so FakeGUI_UpdateInfo can snap back to it after a
		// shake.
		fakeGUInameText.transform.position = fakeGUInameTextOriginalPos = new Vector3(0.012f, 0.925f, 0.1f);

		// Health bar and Mana bar
		fakeGUIhealthBar = (GUITexture)(Instantiate(fakeGUItexture));
		Helpers.SetActive(fakeGUIhealthBar.gameObject, true, false);
		// The bars get their size and position only in FakeGUI_UpdateHealth and
		// FakeGUI_UpdateMana.
		fakeGUIhealthBar.texture = GUIMgr.i.healthAndMana[1];
		fakeGUIhealthBar.name = "Healthbar";
		fakeGUIhealthBar.transform.parent = fakeGUI;

		fakeGUImanaBar = (GUITexture)(Instantiate(fakeGUItexture));
		Helpers.SetActive(fakeGUImanaBar.gameObject, true, false);
		fakeGUImanaBar.texture = GUIMgr.i.healthAndMana[3];
		fakeGUImanaBar.name = "Manabar";
		fakeGUImanaBar.transform.parent = fakeGUI;

		// the buttons
		fakeGUIbuttonCameraFocus.localScale = new Vector3(fakeGUIbuttonCameraFocus.localScale.x, fakeGUIbuttonCameraFocus.localScale.x * ((float)Screen.width/Screen.height), 0f);
		// As with the focus button above, each button's height becomes its width times the screen
		// aspect so it is square in pixels: at 1024 by 768 a width of 0.1 gives a height of about
		// 0.133, both 102.4 pixels.
		fakeGUIbuttonCameraMove.localScale = new Vector3(fakeGUIbuttonCameraMove.localScale.x, fakeGUIbuttonCameraMove.localScale.x * ((float)Screen.width/Screen.height), 0f);
		fakeGUIbuttonCameraRotate.localScale = new Vector3(fakeGUIbuttonCameraRotate.localScale.x, fakeGUIbuttonCameraRotate.localScale.x * ((float)Screen.width/Screen.height), 0f);

		// ipad - scale buttons
		if(GUIMgr.i.isIPad) {
			// Buttons shrink to 60% and move toward the screen edges at mid height: the rotate
			// button keeps 45% of its distance from the right edge, so x 0.9 becomes 0.955, and
			// the move button keeps 45% of its x, so 0.1 becomes 0.045. The focus button then sits
			// above the move button by 1.25 of its own height.
			float factor = 0.6f;
			float diffY = 0.45f;

			fakeGUIbuttonCameraMove.localScale *= factor;
			fakeGUIbuttonCameraRotate.localScale *= factor;
			fakeGUIbuttonCameraFocus.localScale *= factor;

			fakeGUIbuttonCameraRotate.position = new Vector3(1.0f - (1f - fakeGUIbuttonCameraRotate.position.x)*diffY, 0.5f, fakeGUIbuttonCameraRotate.position.z);
			fakeGUIbuttonCameraMove.position = new Vector3(fakeGUIbuttonCameraMove.position.x*diffY, 0.5f, fakeGUIbuttonCameraMove.position.z);
			fakeGUIbuttonCameraFocus.position = new Vector3(fakeGUIbuttonCameraMove.position.x, fakeGUIbuttonCameraMove.position.y + fakeGUIbuttonCameraFocus.localScale.y * 1.25f, fakeGUIbuttonCameraFocus.position.z);
		}

		// Rest positions and scales are recorded after all adjustments; CameraControl returns the
		// buttons to them when a touch ends.
		fakeGUIbuttonCameraMoveStartPos = fakeGUIbuttonCameraMove.position;
		fakeGUIbuttonCameraMoveStartScale = fakeGUIbuttonCameraMove.localScale;
		fakeGUIbuttonCameraRotateStartPos = fakeGUIbuttonCameraRotate.position;
		fakeGUIbuttonCameraRotateStartScale = fakeGUIbuttonCameraRotate.localScale;

		// The template is hidden at zero position and scale only after the name text was cloned
		// from it; CreateShortMessage clones it again for each message.
		fakeGUImessage.transform.position = Vector3.zero;
		fakeGUImessage.transform.localScale = Vector3.zero;
		Helpers.SetActive(fakeGUImessage.gameObject, false, true);
	}

	/// <summary>
	/// Enables the fake GUI.
	/// </summary>
	public void FakeGUI_Enable(bool enable)
	{
		// The focus button is shown only while the camera is unlocked, the same rule LockCam
		// applies.
		fakeGUIinfoText.enabled = enable;
		fakeGUInameText.enabled = enable;
		fakeGUIhealthBar.enabled = enable;
		fakeGUImanaBar.enabled = enable;
		fakeGUIbuttonCameraMove.guiTexture.enabled = enable;
		fakeGUIbuttonCameraRotate.guiTexture.enabled = enable;
		fakeGUIbuttonCameraFocus.guiTexture.enabled = enable && !GameSave.data.cameraIsLocked;
	}

	/// <summary>
	/// Updates the GUI info Text.
	/// </summary>
	public void FakeGUI_UpdateInfo(bool shake = false)
	{
		// A negative level or card count marks an unset save and blanks the text; without a hero
		// the hunger part is left out.
		if(GameSave.data.dungeonLevel < 0 || GameSave.data.dungeonCards < 0) {	// not yet initialized
			fakeGUIinfoText.text = string.Empty;
		} else if(mainCharacter == null) {
			fakeGUIinfoText.text = "Dungeon: " + GameSave.data.dungeonLevel + " - Cards: " + GameSave.data.dungeonCards;
		} else {
			fakeGUIinfoText.text = "Dungeon: " + GameSave.data.dungeonLevel + " - Cards: " + GameSave.data.dungeonCards + " - You are " + mainCharacter.GetHungrynessAdjective() + ".";
		}

		// With shake set, each call moves the name text 10% of the remaining way toward (0.5,
		// 0.6), so repeated calls glide it to the middle; otherwise it jumps back to its original
		// top-left spot.
		fakeGUInameText.text = nameText;
		if(shake) {
			fakeGUInameText.transform.position = Vector3.Lerp(fakeGUInameText.transform.position, new Vector3(0.5f, 0.6f, fakeGUInameTextOriginalPos.z), 0.1f);
			fakeGUInameText.anchor = TextAnchor.MiddleCenter;
		} else {
			fakeGUInameText.transform.position = fakeGUInameTextOriginalPos;
			fakeGUInameText.anchor = TextAnchor.UpperLeft;
		}
	}

	/// <summary>
	/// 	Sets the name text.
	/// </summary>
	/// <param name="text">Text.</param>
	public void FakeGUI_SetNameText(string text, bool shake = false)
	{
		// Cancelling the pending removal before scheduling a new one keeps the text until one
		// second after the last call, not the first.
		nameText = text;
		FakeGUI_UpdateInfo(shake);
		CancelInvoke("FakeGUI_RemoveNameText");
		Invoke("FakeGUI_RemoveNameText", 1.0f);
	}

	public void FakeGUI_RemoveNameText()
	{
		// Called by name through Invoke in FakeGUI_SetNameText, so renaming it breaks that timer.
		nameText = string.Empty;
		FakeGUI_UpdateInfo(false);
	}

	public void FakeGUI_UpdateHealth()
	{
		// Bar width is 0.3 of the screen times health over MaxHealth, and the centre shifts by
		// half the width so the left edge stays at 0.688 while the bar shrinks toward it. Example:
		// health 5 of 10 gives width 0.15 and centre x 0.7 + 0.075 - 0.012 = 0.763. Without a hero
		// the bar is scaled to nothing.
		if(fakeGUIhealthBar == null) {
			return;
		}

		if(mainCharacter != null)
		{
			float barXBorders = 0.3f;
			float scaleX = barXBorders * mainCharacter.saveData.health / mainCharacter.skills[(int)Skill.MaxHealth];

			fakeGUIhealthBar.transform.position = new Vector3(1.0f-barXBorders + scaleX*0.5f - 0.012f, 0.98f - GUIMgr.i.barHeight*0.5f, 0.0f);
			fakeGUIhealthBar.transform.localScale = new Vector3(scaleX, GUIMgr.i.barHeight, 0.0f);
		} else {
			fakeGUIhealthBar.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
		}
	}

	public void FakeGUI_UpdateMana()
	{
		// Same layout as the health bar one bar height lower: centre y is 0.98 minus 1.5 bar
		// heights, against 0.98 minus half a bar height for health.
		if(fakeGUImanaBar == null) {
			return;
		}

		if(mainCharacter != null)
		{
			float barXBorders = 0.3f;
			float scaleX = barXBorders * mainCharacter.saveData.mana / mainCharacter.skills[(int)Skill.MaxMana];

			fakeGUImanaBar.transform.position = new Vector3(1.0f-barXBorders + scaleX*0.5f - 0.012f, 0.98f - GUIMgr.i.barHeight*1.5f, 0.0f);
			fakeGUImanaBar.transform.localScale = new Vector3(scaleX, GUIMgr.i.barHeight, 0.0f);
		} else {
			fakeGUImanaBar.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// Point-in-rectangle test for an element whose position is its centre and whose localScale is
	/// its full width and height, in normalized screen units. Comparisons are strict, so a point
	/// exactly on an edge misses.
	/// </summary>
	private bool FakeGUI_MouseTest(Transform t, Vector3 mousePos)
	{
		if(t.position.x - t.localScale.x*0.5f < mousePos.x) {
			if(t.position.x + t.localScale.x*0.5f > mousePos.x) {
				if(t.position.y - t.localScale.y*0.5f < mousePos.y) {
					if(t.position.y + t.localScale.y*0.5f > mousePos.y)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same test with the point as an array holding x and y in its first two entries, as
	/// CameraControl builds it.
	/// </summary>
	private bool FakeGUI_MouseTest(Transform t, float[] mousePos)
	{
		if(t.position.x - t.localScale.x*0.5f < mousePos[0]) {
			if(t.position.x + t.localScale.x*0.5f > mousePos[0]) {
				if(t.position.y - t.localScale.y*0.5f < mousePos[1]) {
					if(t.position.y + t.localScale.y*0.5f > mousePos[1])
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Drops the left bound: any point left of the right edge within the vertical span hits, so the
	/// move button also catches touches between it and the left screen edge.
	/// </summary>
	private bool FakeGUI_MouseTestLeft(Transform t, float[] mousePos)
	{
		if(t.position.x + t.localScale.x*0.5f > mousePos[0]) {
				if(t.position.y - t.localScale.y*0.5f < mousePos[1]) {
					if(t.position.y + t.localScale.y*0.5f > mousePos[1])
					{
						return true;
					}
				}
		}

		return false;
	}

	/// <summary>
	/// Drops the right bound, so the rotate button also catches touches between it and the right
	/// screen edge.
	/// </summary>
	private bool FakeGUI_MouseTestRight(Transform t, float[] mousePos)
	{
		if(t.position.x - t.localScale.x*0.5f < mousePos[0]) {
				if(t.position.y - t.localScale.y*0.5f < mousePos[1]) {
					if(t.position.y + t.localScale.y*0.5f > mousePos[1])
					{
						return true;
					}
				}
		}

		return false;
	}

	/// <summary>
	/// Keeps only the right and top bounds, so everything left of and below the top-right corner
	/// hits.
	/// </summary>
	private bool FakeGUI_MouseTestBottomLeft(Transform t, float[] mousePos)
	{
		if(t.position.x + t.localScale.x*0.5f > mousePos[0]) {
					if(t.position.y + t.localScale.y*0.5f > mousePos[1])
					{
						return true;
					}
		}

		return false;
	}

	/// <summary>
	/// Keeps only the left and top bounds, covering everything right of and below the top-left
	/// corner.
	/// </summary>
	private bool FakeGUI_MouseTestBottomRight(Transform t, float[] mousePos)
	{
		if(t.position.x - t.localScale.x*0.5f < mousePos[0]) {
					if(t.position.y + t.localScale.y*0.5f > mousePos[1])
					{
						return true;
					}
		}

		return false;
	}

	#endregion

	#region GAME CONTROLLER

	private void StartGame()
	{
		// Marks level setup as running; Update's death check waits until StartGameCR clears it,
		// since the hero may still be null until then.
		gameStarted = true;

		// One of four diagonal views: 45, 135, 225 or 315 degrees.
		GameSave.data.cameraRotation = 45.0f + 90.0f*UnityEngine.Random.Range(0, 4);
		// The pivot is zeroed before the camera is placed so LookAt aims from a known frame;
		// turning the pivot afterwards orbits the aimed camera to the chosen angle.
		camDummy.eulerAngles = Vector3.zero;
		// With GUIMgr.i.isIPad set, the start zoom is a quarter of the way from min to max; with
		// the limits scaled in Start that is 5 + 30 * 0.25 = 12.5.
		GameSave.data.cameraZoomFactor = !GUIMgr.i.isIPad ? camMinZoom : (camMinZoom + (camMaxZoom - camMinZoom)*0.25f);	// IPAD !!!
		
		camMain.transform.localPosition = camLookAtVec * GameSave.data.cameraZoomFactor;
		camMain.transform.LookAt(camDummy);
		camDummy.eulerAngles = new Vector3(0.0f, GameSave.data.cameraRotation, 0.0f);

		InitGame();

		// set storyContentLeft at start of level
		GameSave.data.storyContentLeft = new List<int>();
		// Entry 0 stands for the level's last card and entries 1 to contents.Length for story
		// contents; ExtentLevelCR removes them as they are placed. Example: three contents give 0,
		// 1, 2, 3.
		for(int i = 0; i < CardMgr.i.story.contents.Length+1; i++) {
			GameSave.data.storyContentLeft.Add(i);
		}

		// Locking here means StartGameCR reads true as the previous lock state and so relocks the
		// camera when setup ends.
		LockCam(true);
		StartCoroutine("StartGameCR");
	}

	private IEnumerator StartGameCR()
	{
		// Each yield return null lets one frame pass between setup steps.
		StopMusic();

		GameSave.data.dungeonCards = startNumberOfCards;
		FakeGUI_UpdateInfo(false);

		bool camIsLockedOld = GameSave.data.cameraIsLocked;
		// Unlocking keeps CameraControl from pulling the pivot to a kept hero's old position, so
		// the FocusCamera call below holds during setup.
		GameSave.data.cameraIsLocked = false;

		yield return null;	// wait till next synchronisation point!

		// create first card
		Card card = null;
		// A negative firstCard means a random card; the first card always sits at grid position 0,
		// 0 with a random rotation of 0 to 3.
		if(CardMgr.i.story.firstCard < 0) {
			card = CardMgr.i.CreateRandomCard(0, 0, UnityEngine.Random.Range(0, 4));
		} else {
			card = CardMgr.i.CreateCard(CardMgr.i.story.firstCard, 0, 0, UnityEngine.Random.Range(0, 4));
		}
		yield return null;	// wait till next synchronisation point!

		// create first decoration
		Tile ladder = card.GetRandomFreeTile(true);
		// The hero starts on a floor tile next to the ladder tile.
		Tile mainCharTile = ladder.GetRandomFloorNeighbour(true);
		FocusCamera(mainCharTile.worldPos);

		// RestartGame sets GUIMgr.i.gameStart to true, which skips this level banner.
		if(!GUIMgr.i.gameStart)
		{
			Invoke("LevelMessageInvoke", 1.9f);
		}

		card.Animate(0.5f);
		// The drop sound is timed to end as the 0.5-second card animation ends; the next wait adds
		// 0.05 seconds before the decoration appears.
		yield return new WaitForSeconds(0.5f - SoundMgr.i.cardDrop.length);
		SoundMgr.i.Play(SoundMgr.i.cardDrop);
		yield return new WaitForSeconds(SoundMgr.i.cardDrop.length + 0.05f);
		DecorationMgr.i.CreateDecoration(CardMgr.i.story.firstDecoration, ladder);

		// main character
		if(mainCharacter == null)
		{
			mainCharacter = CreatureMgr.i.CreateCreature(0, mainCharTile, -1);	// -1: no skill loss
			// Only a run without a surviving hero builds one; the player flag and the non-hostile
			// setting separate it from monsters.
			mainCharacter.saveData.isControlledByPlayer = true;
			mainCharacter.skills[(int)Skill.MaxHealth] = 10;	// MaxHealth
			mainCharacter.skills[(int)Skill.MaxMana] = 10;	// MaxMana
			mainCharacter.skills[(int)Skill.Speed] = 2;	// 2 attacks per round
			mainCharacter.saveData.hostile = false;
			
			// weapon
			Item item = ItemMgr.i.CreateItem(10, mainCharacter, GameSave.data.dungeonLevel);
			mainCharacter.Equip(item);

			// shield or stick
			item = ItemMgr.i.CreateItem((UnityEngine.Random.value < 0.5f)? 0 : 3, mainCharacter, GameSave.data.dungeonLevel);
			mainCharacter.Equip(item);

			// potions
			item = ItemMgr.i.CreateItem(18, mainCharacter, GameSave.data.dungeonLevel);	// healthpotion
			item = ItemMgr.i.CreateItem(15, mainCharacter, GameSave.data.dungeonLevel);	// manapotion
		}
		else
		{
			// A hero kept by NextLevel is registered again on the new tile and its state saved.
			CreatureMgr.i.RegisterCreature(mainCharacter, mainCharTile);
			mainCharacter.Save();
		}

		// Stored so ReloadData can copy these skills back onto the hero after a load.
		GameSave.data.mainCharacterSkills = mainCharacter.skills;

		mainCharacter.Animate(0.8f);
		// The rim color marks the hero; ReloadData sets the same color after a load.
		mainCharacter.GetComponentInChildren<Renderer>().material.SetColor("_RimColor", heroColor);
		yield return new WaitForSeconds(0.8f+0.005f);

		// items
		for (int i = 0; i < 3; i++)
		{
			ItemMgr.i.CreateRandomItem(card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
		}

		// create FoodTable on a random card
		GameSave.data.foodTableCard = UnityEngine.Random.Range(6, 12);	// be in the middle of the dungeon

		// The food table card stored above is 6 to 11, since Range with int arguments excludes the
		// upper bound. Clearing gameStarted lets Update's death check run again.
		gameStarted = false;
		if(musicActive) {
			InitMusic(musicChosen);
		}

		// Because StartGame called LockCam(true) before this coroutine began, the restored value
		// is true and the camera ends locked on the hero.
		GameSave.data.cameraIsLocked = camIsLockedOld;
		LockCam(GameSave.data.cameraIsLocked);

		// The first card counts as opened; the save captures the finished level before creature
		// updates start.
		GameSave.data.statsOpenedCards++;
		GameSave.Save();
		FakeGUI_UpdateInfo(false);
		FakeGUI_UpdateHealth();
		FakeGUI_UpdateMana();

		CreatureMgr.i.StartUpdate(true);
	}

	private void LevelMessageInvoke()
	{
		// Invoked by name 1.9 seconds into StartGameCR; if the hero is gone by then, no banner
		// appears.
		if(mainCharacter != null)
		{
			ShortMessage m = mainCharacter.Message("Dungeon " + GameSave.data.dungeonLevel + " reached:\n" + CardMgr.i.nameOfLevel, 0, 0.25f);
			m.offset = -80.0f;
		}
	}

	public void ResetEverything()
	{
		// Creature updates stop first so nothing acts while the scene is torn down; after
		// GameSave.Reset the level, level-up count and camera lock are set and the hero reference
		// is dropped.
		CreatureMgr.i.StopUpdate();

		GameSave.Reset();

		GameSave.data.levelUp = 0;
		GameSave.data.dungeonLevel = 1;
		GameSave.data.cameraIsLocked = true;
		mainCharacter = null;

		DecorationMgr.i.DestroyAllDecorations();
		CreatureMgr.i.DestroyAllCreatures(null);
		ItemMgr.i.DestroyAllItems(null);
		CardMgr.i.DestroyAllCards();
	}

	public void RestartGame()
	{
		// A negative dungeonLevel means nothing to clear, so ResetEverything runs only for a
		// started game. Dungeon 1 maps to CardMgr level index 0, matching NextLevel's dungeonLevel
		// - 1.
		GUIMgr.i.gameStart = true;
		GameSave.data.cameraIsLocked = true;

		if(GameSave.data.dungeonLevel >= 0) {
			ResetEverything();
		}
		
		GameSave.data.dungeonLevel = 1;
		CardMgr.i.ChangeToLevel(0);

		StartGame();
	}

	public void NextLevel()
	{
		// The level number rises before ChangeToLevel, so leaving dungeon 2 loads index 2 for
		// dungeon 3. The hero and its inventory items are passed to the destroy calls, and
		// StartGame registers the hero on the new first card.
		CreatureMgr.i.StopUpdate();

		// End of level
		GameSave.data.dungeonLevel++;

		DecorationMgr.i.DestroyAllDecorations();
		CreatureMgr.i.DestroyAllCreatures(mainCharacter);	// main Character not destroyed!
		ItemMgr.i.DestroyAllItems(mainCharacter.inventory.items);	// items in inventory won't be deleted!
		CardMgr.i.DestroyAllCards();

		CardMgr.i.ChangeToLevel(GameSave.data.dungeonLevel - 1);

		StartGame();
		FakeGUI_UpdateInfo(false);
	}

	#endregion
	
	#region CONTROLLER

	private void Update()
	{
		// Orientation is checked every frame before the GUI check, so it follows the device even
		// while menus are open.
		if (Input.deviceOrientation != currentOrientation) {
			AdjustOrientation();
		}

		if(GUIMgr.i.enabled) {
			return;
		}

		// random one-time-messages: Hmm, I could light my torch.
		if(mainCharacter != null && GameSave.data.dungeonLevel == 1) {
			// The hint runs only on dungeon 1 while the hero has a light source and its
			// lightCounter is zero or less.
			if(mainCharacter.saveData.lightCounter <= 0 && mainCharacter.Has(ItemType.LightSource))
			{
				helpTextCounter -= Time.deltaTime;

				if(helpTextCounter < 0.0f)
				{
					helpTextCounter = UnityEngine.Random.value*10.0f + 10.0f;
					mainCharacter.Message("\"Hmm, I could light my torch.\"", 0, 0.5f);
				}
			}
		}

		// check if player died
		if(mainCharacter == null && !gameStarted) {
			// gameStarted is true only during level setup, when a missing hero is expected.
			deathTime += Time.deltaTime;
			if(deathTime > 4.0f)
			{
				GUIMgr.i.Die();
			}
		}

		CameraControl();
	}

	// -------------------------
	// CAMERA
	// -------------------------

	private void LockCam(bool lockIt)
	{
		// The focus button is hidden while locked, because a locked camera already follows the
		// hero every frame.
		GameSave.data.cameraIsLocked = lockIt;
		fakeGUIbuttonCameraFocus.guiTexture.enabled = !lockIt;
	}

	private void CameraControl()
	{
		// is the cursor over the gui?
		for (int i = 0; i < 5; i++) {
			// Clear requests from the previous frame take effect now, one frame after the finger
			// lifted.
			if(mouseOverGUITurnOff[i]) {
				mouseOverGUITurnOff[i] = mouseOverGUI[i] = false;
			}
		}

		

		// single touch
		// ------------

		if (cameraMoveTouchId < 0) {
			// A new move touch is taken only from touches that began this frame over the button
			// area. The third entry of pos is y divided by screen width, so vertical drags later
			// use the same unit as horizontal ones.
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);
				if (t.phase == TouchPhase.Began) {
					float[] pos = new float[] { t.position.x / Screen.width, t.position.y / Screen.height, t.position.y / Screen.width };
					// With GUIMgr.i.isIPad set only the left-open strip counts; otherwise the
					// wider bottom-left area counts too.
					if( (!GUIMgr.i.isIPad && FakeGUI_MouseTestBottomLeft(fakeGUIbuttonCameraMove, pos)) || FakeGUI_MouseTestLeft(fakeGUIbuttonCameraMove, pos) ) {
						cameraMoveStartPos = pos;
						mouseOverGUI[t.fingerId] = true;
						cameraMoveTouchId = t.fingerId;
						break;
					}
				}
			}
		}

		if (cameraMoveTouchId >= 0)
		{
			// Looks the owning finger up each frame; if it is no longer listed, t stays null and
			// the release branch below runs.
			Touch? t = null;

			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).fingerId == cameraMoveTouchId)
				{
					t = Input.GetTouch(i);
				}
			}

			// Each frame the button moves 45% of the remaining way toward where the touch began
			// and grows toward 1.5 times its rest scale.
			fakeGUIbuttonCameraMove.position = new Vector3(Mathf.Lerp(fakeGUIbuttonCameraMove.position.x, cameraMoveStartPos[0], 0.45f), Mathf.Lerp(fakeGUIbuttonCameraMove.position.y, cameraMoveStartPos[1], 0.45f), 0.0f);
			fakeGUIbuttonCameraMove.localScale = Vector3.Lerp(fakeGUIbuttonCameraMove.localScale, fakeGUIbuttonCameraMoveStartScale*1.5f, 0.45f);

			if (t.HasValue && t.Value.phase != TouchPhase.Canceled && t.Value.phase != TouchPhase.Ended) {
				
				LockCam(false);
				// Touching the move button unlocks the camera. Drag offsets from the touch start
				// are clamped to half the button's current width: a width of 0.1 limits x to
				// ±0.05, and at zoom 2.5 a full push pans 0.05 * 10 * 3.5 = 1.75 units per second,
				// faster when zoomed out.
				float x = t.Value.position.x / Screen.width - cameraMoveStartPos[0];
				if(x > fakeGUIbuttonCameraMove.localScale.x*0.5f) {
					x = fakeGUIbuttonCameraMove.localScale.x*0.5f;
				} else if(x < -fakeGUIbuttonCameraMove.localScale.x*0.5f) {
					x = -fakeGUIbuttonCameraMove.localScale.x*0.5f;
				}

				float z = t.Value.position.y / Screen.width - cameraMoveStartPos[2];
				if(z > fakeGUIbuttonCameraMove.localScale.x*0.5f) {
					z = fakeGUIbuttonCameraMove.localScale.x*0.5f;
				} else if(z < -fakeGUIbuttonCameraMove.localScale.x*0.5f) {
					z = -fakeGUIbuttonCameraMove.localScale.x*0.5f;
				}

				Vector3 v = new Vector3(x*10.0f, 0.0f, z*10.0f) * Time.deltaTime * (GameSave.data.cameraZoomFactor + 1.0f);
				
				// Space.Self makes the pan follow the pivot's rotation, so pushing up always moves
				// away from the camera.
				camDummy.transform.Translate(v, Space.Self);
			} else {
				// On release the button snaps back to its rest position and scale, and the
				// finger's GUI flag clears next frame.
				fakeGUIbuttonCameraMove.position = fakeGUIbuttonCameraMoveStartPos;
				fakeGUIbuttonCameraMove.localScale = fakeGUIbuttonCameraMoveStartScale;
				mouseOverGUITurnOff[cameraMoveTouchId] = true;
				cameraMoveTouchId = -1;
			}
		}

		// The rotate touch is picked the same way on the right, using the bottom-right area unless
		// GUIMgr.i.isIPad is set.
		if (cameraRotateTouchId < 0) {
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);
				if (t.phase == TouchPhase.Began) {
					float[] pos = new float[] { t.position.x / Screen.width, t.position.y / Screen.height, t.position.y / Screen.width };
					if( (!GUIMgr.i.isIPad && FakeGUI_MouseTestBottomRight(fakeGUIbuttonCameraRotate, pos)) || FakeGUI_MouseTestRight(fakeGUIbuttonCameraRotate, pos) ) {
						cameraRotateStartPos = pos;
						mouseOverGUI[t.fingerId] = true;
						cameraRotateTouchId = t.fingerId;
						break;
					}
				}
			}
		}
		
		
		if (cameraRotateTouchId >= 0) {

			Touch? t = null;
			
			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).fingerId == cameraRotateTouchId)
				{
					t = Input.GetTouch(i);
				}
			}
			
			fakeGUIbuttonCameraRotate.position = new Vector3(Mathf.Lerp(fakeGUIbuttonCameraRotate.position.x, cameraRotateStartPos[0], 0.45f), Mathf.Lerp(fakeGUIbuttonCameraRotate.position.y, cameraRotateStartPos[1], 0.45f), 0.0f);
			fakeGUIbuttonCameraRotate.localScale = Vector3.Lerp(fakeGUIbuttonCameraRotate.localScale, fakeGUIbuttonCameraRotateStartScale*1.5f, 0.45f);
			
			if (t.HasValue && t.Value.phase != TouchPhase.Canceled && t.Value.phase != TouchPhase.Ended) {
				
				// Only horizontal drag rotates, clamped like the move drag.
				float x = t.Value.position.x / Screen.width - cameraRotateStartPos[0];
				
				if(x > fakeGUIbuttonCameraRotate.localScale.x*0.5f) {
					x = fakeGUIbuttonCameraRotate.localScale.x*0.5f;
				} else if(x < -fakeGUIbuttonCameraRotate.localScale.x*0.5f) {
					x = -fakeGUIbuttonCameraRotate.localScale.x*0.5f;
				}
				
				// The turn is applied per frame and scales with the drag and with 160 divided by
				// the screen dpi. Example: x 0.05 at 160 dpi gives 0.05 * 1.6 * 0.9 = 0.072 per
				// frame. The new yaw is saved so ReloadData can restore it.
				camDummy.RotateAround(Vector3.up, x*rotationSpeed*0.9f * (160f/Screen.dpi));
				GameSave.data.cameraRotation = camDummy.eulerAngles.y;
			} else {
				fakeGUIbuttonCameraRotate.position = fakeGUIbuttonCameraRotateStartPos;
				fakeGUIbuttonCameraRotate.localScale = fakeGUIbuttonCameraRotateStartScale;
				mouseOverGUITurnOff[cameraRotateTouchId] = true;
				cameraRotateTouchId = -1;
			}
		}

		// two touches
		// -----------

		// search for new touche
		for (int i = 0; i < 2; i++) {
			// Each free pinch slot takes the first touch that began this frame and is not held by
			// the other slot or by the move and rotate controls, which were assigned earlier in
			// this same call.
			if (cameraZoomTouchIds[i] < 0) {
				for (int j = 0; j < Input.touchCount; j++) {
					Touch t = Input.GetTouch(j);
					if (t.phase == TouchPhase.Began && cameraZoomTouchIds[1-i] != t.fingerId && cameraMoveTouchId != t.fingerId && cameraRotateTouchId != t.fingerId) {
						cameraZoomTouchIds[i] = t.fingerId;
						break;
					}
				}
			}
		}

		if(cameraZoomTouchIds[0] >= 0 || cameraZoomTouchIds[1] >= 0) {

			Touch? t0 = null;
			Touch? t1 = null;

			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).fingerId == cameraZoomTouchIds[0]) {
					t0 = Input.GetTouch(i);
				} else if(Input.GetTouch(i).fingerId == cameraZoomTouchIds[1]) {
					t1 = Input.GetTouch(i);
				}
			}
			
			// Touch 0
			if(t0.HasValue) {
				// An ended finger frees its slot; a finger is marked over the GUI only while both
				// pinch fingers are present, so a lone touch is left to other input.
				if(t0.Value.phase == TouchPhase.Canceled || t0.Value.phase == TouchPhase.Ended)
				{
					mouseOverGUITurnOff[cameraZoomTouchIds[0]] = true;
					cameraZoomTouchIds[0] = -1;
				}
				else
				{
					if(t1.HasValue)
					{
						mouseOverGUI[cameraZoomTouchIds[0]] = true;
					}
				}
			}
			
			// Touch 1
			if(t1.HasValue) {
				if(t1.Value.phase == TouchPhase.Canceled || t1.Value.phase == TouchPhase.Ended)
				{
					mouseOverGUITurnOff[cameraZoomTouchIds[1]] = true;
					cameraZoomTouchIds[1] = -1;
				}
				else
				{
					if(t0.HasValue)
					{
						mouseOverGUI[cameraZoomTouchIds[1]] = true;
					}
				}
			}
			
			// Zoom
			if(cameraZoomTouchIds[0] >= 0 && cameraZoomTouchIds[1] >= 0) {
				// Distance is in pixels. Fingers moving apart make d negative and shrink the zoom
				// factor, bringing the camera closer. Example: a distance dropping by 100 pixels
				// in a 0.016-second frame adds 100 * 0.016 * 0.8 = 1.28 before clamping; changes
				// of 0.01 pixel or less are ignored.
				float len = Vector2.Distance(t0.Value.position, t1.Value.position);
				
				if(cameraZoomOldDistance > 0.0f) {
					float d = cameraZoomOldDistance - len;
					if(Mathf.Abs(d) > 0.01f) {
						GameSave.data.cameraZoomFactor += d*Time.deltaTime*0.8f;
						GameSave.data.cameraZoomFactor = Mathf.Min(camMaxZoom, Mathf.Max(camMinZoom, GameSave.data.cameraZoomFactor));
						camMain.transform.localPosition = camLookAtVec * GameSave.data.cameraZoomFactor;
					}
				}
				
				cameraZoomOldDistance = len;
			} else {
				cameraZoomOldDistance = -1f;
			}
		}

		// FOCUS CAMERA
		// ------------

		// search for a touche
		if(!GameSave.data.cameraIsLocked && cameraFocusTouchId < 0) {
			// Focus presses are only looked for while the camera is unlocked, which is also when
			// the button is visible.
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);

				float[] pos = new float[] { t.position.x / Screen.width, t.position.y / Screen.height, t.position.y / Screen.width };
				
				if(t.phase == TouchPhase.Began && FakeGUI_MouseTest(fakeGUIbuttonCameraFocus, pos)) {
					mouseOverGUI[t.fingerId] = true;
					cameraFocusTouchId = t.fingerId;

					Focus();
					break;
				}
			}
		}

		// The focus touch is held until its finger leaves the touch list, unlike move and rotate,
		// which release on Ended or Canceled.
		if(cameraFocusTouchId >= 0) {
			Touch? t = null;
			
			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).fingerId == cameraFocusTouchId) {
					t = Input.GetTouch(i);
				}
			}

			if(!t.HasValue) {
				mouseOverGUITurnOff[cameraFocusTouchId] = true;
				cameraFocusTouchId = -1;
			}
		}

		// Focus Camera
		if(mainCharacter != null && GameSave.data.cameraIsLocked) {
			// While locked the pivot follows the hero every frame, overriding any pan.
			FocusCamera(mainCharacter.transform.position);
		}
	}

	public void FocusCamera(Vector3 pos)
	{
		// Only x and z of the target are used; the pivot height is fixed at 0.6.
		camDummy.position = new Vector3(pos.x, 0.6f, pos.z);
	}
	
	public void Focus()
	{
		// Locks the camera onto the hero and has it say one of seven random lines, with a random
		// third argument from 0.1 to 0.4. ResetInputAxes clears this frame's input state.
		LockCam(true);

		Input.ResetInputAxes();
		float seconds = UnityEngine.Random.value*0.3f + 0.1f;
		switch(UnityEngine.Random.Range(0, 7))
		{
			case 0: mainCharacter.Message("What's up?", -1, seconds); break;
			case 1: mainCharacter.Message("Nice game, isn't it?", -1, seconds); break;
			case 2: mainCharacter.Message("I need a stronger weapon!", -1, seconds); break;
			case 3: mainCharacter.Message("Ah! There I am!", -1, seconds); break;
			case 4: mainCharacter.Message("Exciting times, these days.", -1, seconds); break;
			case 5: mainCharacter.Message("Hey!", -1, seconds); break;
			case 6: mainCharacter.Message("More beer! *burps*", -1, seconds); break;
		}

	}

	#endregion

	#region CARDS & GAMELOGIC

	/// <summary>
	///	Open a new Card from the current Card.
	/// </summary>
	public bool ExtentLevel(Card c, int newNeighbour, float seconds)
	{
		// Returns false with nothing changed once the card supply is used up. The count drops
		// before the coroutine starts, so ExtentLevelCR already sees the reduced number in its
		// story check.
		if(GameSave.data.dungeonCards <= 0) {
			return false;
		}

		GameSave.data.dungeonCards--;
		GameSave.data.statsOpenedCards++;

		FakeGUI_UpdateInfo(false);
		StartCoroutine(ExtentLevelCR(c, newNeighbour, seconds));

		return true;
	}

	private IEnumerator ExtentLevelCR(Card c, int newNeighbour, float seconds)
	{
		Position p = c.position;
		// Neighbour 1 is +x, 3 is -x, 0 is +y and 2 is -y; any other value leaves the position
		// unchanged. The conditional binds last, so for 3 the x line reads 0 - 1.
		p.x += (newNeighbour == 1) ? 1 : 0 - ((newNeighbour == 3) ? 1 : 0);
		p.y += (newNeighbour == 0) ? 1 : 0 - ((newNeighbour == 2) ? 1 : 0);
		
		bool isLastCard = false;
		
		// create Card
		CardMgr.Story.Content storyContent = null;
		Card card = null;
		int storyIndex = -1;
		// Chance of placing story content on a card. Example: three contents and 20 starting cards
		// give 0.75 * 4 / 20 = 0.15.
		float probability = 0.75f * (CardMgr.i.story.contents.Length+1) / startNumberOfCards;
		// Story content is also forced once the cards left are no more than the entries left, so
		// the remaining entries get placed as the supply runs out.
		if(GameSave.data.storyContentLeft.Count > 0 && (UnityEngine.Random.value < probability || GameSave.data.dungeonCards <= GameSave.data.storyContentLeft.Count))
		{
			// we're out of cards or out of luck - get something from the story:
			storyIndex = (GameSave.data.storyContentLeft.Count > 1) ? GameSave.data.storyContentLeft[UnityEngine.Random.Range(1, GameSave.data.storyContentLeft.Count)] : 0;
			GameSave.data.storyContentLeft.Remove(storyIndex);
			
			if(storyIndex == 0) {
				// this is the last Card
				isLastCard = true;
				if(CardMgr.i.story.lastCard >= 0) {
					card = CardMgr.i.CreateCard(CardMgr.i.story.lastCard, p.x, p.y, UnityEngine.Random.Range(0, 4));
				} else {
					card = CardMgr.i.CreateRandomCard(p.x, p.y, UnityEngine.Random.Range(0, 4));
				}
				
				card.isImportant = true;	// ALWAYS SHOWN!
			} else {
				// Contents are shifted by one because entry 0 is the last card; a content with a
				// negative card index falls through to a random card but still supplies its item
				// or NPC below.
				storyContent = CardMgr.i.story.contents[storyIndex-1];
				if(storyContent.card >= 0) {
					card = CardMgr.i.CreateCard(storyContent.card, p.x, p.y, UnityEngine.Random.Range(0, 4));
				}
			}
		}
		if(card == null) {
			card = CardMgr.i.CreateRandomCard(p.x, p.y, UnityEngine.Random.Range(0, 4));
		}
		
		card.Animate(seconds*0.5f);
		yield return new WaitForSeconds(seconds*0.5f - SoundMgr.i.cardDrop.length);
		SoundMgr.i.Play(SoundMgr.i.cardDrop);
		yield return new WaitForSeconds(SoundMgr.i.cardDrop.length + 0.05f);
		
		// create Decorations:
		if(isLastCard) {
			// Decorations drop from 20 units above over 0.2 seconds plus up to 0.29 of seconds.
			GameObject go = DecorationMgr.i.CreateDecoration(CardMgr.i.story.lastDecoration, card.GetRandomFreeTile(true));
			iTween.MoveFrom(go, iTween.Hash("time", seconds*0.29f*UnityEngine.Random.value + 0.2f, "position", go.transform.position + Vector3.up*20.0f, "easetype", iTween.EaseType.easeOutCirc));
		} else {
			// number of Decorations
			int numDecorations = UnityEngine.Random.Range(CardMgr.i.numOfDecorationsMin, CardMgr.i.numOfDecorationsMax+1);

			// food table
			if(GameSave.data.foodTableCard == CardMgr.i.cards.Count)
			{
				// The food table uses up one of the rolled decorations; it appears when the count
				// of CardMgr.i.cards equals the stored foodTableCard.
				numDecorations--;
				GameObject go = DecorationMgr.i.CreateDecoration(DecorationMgr.i.GetDecorationOfType(DecorationType.FoodTable), card.GetRandomFreeTile(true));
				if(go != null)
				{
					iTween.MoveFrom(go, iTween.Hash("time", seconds*0.29f*UnityEngine.Random.value + 0.2f, "position", go.transform.position + Vector3.up*20.0f, "easetype", iTween.EaseType.easeOutCirc));
				}
			}

			// rest
			for (int i = numDecorations-1; i >= 0; i--)
			{
				// get a random decoration type
				int decoIndex = Helpers.GetRandomIndex(CardMgr.i.probabilitiesDecorations);
				
				GameObject go = null;
				// Torches go on wall tiles, everything else on free floor tiles; a null result is
				// skipped.
				if(DecorationMgr.i.decorationTemplates[decoIndex].type == DecorationType.Torch)
				{
					go = DecorationMgr.i.CreateDecoration(decoIndex, card.GetRandomWallTile());
				}
				else
				{
					go = DecorationMgr.i.CreateDecoration(decoIndex, card.GetRandomFreeTile(true));
				}
				
				if(go != null)
				{
					iTween.MoveFrom(go, iTween.Hash("time", seconds*0.29f*UnityEngine.Random.value + 0.2f, "position", go.transform.position + Vector3.up*20.0f, "easetype", iTween.EaseType.easeOutCirc));
				}
			}
		}
		

		if(storyContent != null && !storyContent.isNPC) {
			// A non-NPC story content replaces the random items with one story item made one level
			// above the dungeon and tagged with its content index.
			Item item = ItemMgr.i.CreateItem(storyContent.assetIndex, card.GetRandomFreeTile(false), GameSave.data.dungeonLevel+1);
			item.saveData.storyIndex = storyIndex-1;
		} else {
			
			// create Items (numOfItems...)
			int numItems = UnityEngine.Random.Range(CardMgr.i.numOfItemsMin, CardMgr.i.numOfItemsMax+1);
			for (int i = 0; i < numItems; i++) {
				// From dungeon 2 on, half the items use a random earlier level from 1 to
				// dungeonLevel - 1.
				if(GameSave.data.dungeonLevel <= 1 || UnityEngine.Random.value < 0.5f) {
					ItemMgr.i.CreateRandomItem(card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
				} else {
					// special case: use items from early level!
					ItemMgr.i.CreateRandomItem(card.GetRandomFreeTile(false), UnityEngine.Random.Range(1, GameSave.data.dungeonLevel));
				}
			}
		}
		
		if(storyContent != null && storyContent.isNPC) {
			// An NPC story content replaces the enemies with one friendly creature named after its
			// content.
			Creature cr = CreatureMgr.i.CreateCreature(storyContent.assetIndex, card.GetRandomFreeTile(false), GameSave.data.dungeonLevel+1);
			if(cr != null) {
				cr.SetHostile(false);
				cr.saveData.storyIndex = storyIndex-1;
				cr.name = CardMgr.i.story.contents[storyIndex-1].name;
				cr.Animate(seconds*0.29f);
			}
		} else {
			
			// number of enemies
			int numEnemies = UnityEngine.Random.Range(CardMgr.i.numOfCreaturesMin, CardMgr.i.numOfCreaturesMax+1);
			// Half the time all enemies share one type drawn from the probability table; otherwise
			// each is drawn separately.
			if(UnityEngine.Random.value < 0.5f) {
				
				// single creature type
				int enemyIndex = Helpers.GetRandomIndex(CardMgr.i.probabilitiesCreatures);
				for (int i = numEnemies-1; i >= 0; i--) {
					Creature cr = CreatureMgr.i.CreateCreature(enemyIndex, card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
					if(cr != null) {
						// On dungeon 1, enemies on the first five cards have strength,
						// dodge and block halved (integer division) to ease the start.
						if(GameSave.data.dungeonLevel == 1 && CardMgr.i.cards.Count < 6) {
							cr.skills[(int)Skill.Str] /= 2;
							cr.skills[(int)Skill.Dodge] /= 2;
							cr.skills[(int)Skill.Block] /= 2;
						}
						cr.Animate(seconds*0.29f*UnityEngine.Random.value + 0.2f);
						cr.SetHostile(true);
					}
				}
			} else {
				for (int i = numEnemies-1; i >= 0; i--) {
					Creature cr = CreatureMgr.i.CreateRandomCreature(card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
					if(cr != null) {
						if(GameSave.data.dungeonLevel == 1 && CardMgr.i.cards.Count < 6) {
							cr.skills[(int)Skill.Str] /= 2;
							cr.skills[(int)Skill.Dodge] /= 2;
							cr.skills[(int)Skill.Block] /= 2;
						}
						cr.Animate(seconds*0.29f*UnityEngine.Random.value + 0.2f);
						cr.SetHostile(true);
					}
				}
			}
		}

		// Saved only after everything on the card exists.
		GameSave.Save();
	}

	/// <summary>
	/// Rebuilds the scene from a loaded save: the managers reload in the order cards, decorations,
	/// creatures, items, then the first entry of CreatureMgr.i.creatures is taken as the hero and
	/// its skills restored. The camera is rebuilt as in StartGame but with the saved zoom and
	/// rotation, and the GUI opens when a level-up is pending.
	/// </summary>
	public void ReloadData()
	{
		// --- CARDS ---
		CardMgr.i.ReloadData();

		// --- DECORATIONS ---
		DecorationMgr.i.ReloadData();
		
		// --- CREATURES ---
		CreatureMgr.i.ReloadData();

		// --- ITEMS ---
		ItemMgr.i.ReloadData();

		// prepare
		mainCharacter = CreatureMgr.i.creatures[0];
		mainCharacter.skills = GameSave.data.mainCharacterSkills;
		mainCharacter.hungryTextBefore = mainCharacter.GetHungrynessAdjective();
		mainCharacter.GetComponentInChildren<Renderer>().material.SetColor("_RimColor", heroColor);

		InitGame();
		if(musicActive) {
			InitMusic(musicChosen);
		}
		FocusCamera(mainCharacter.transform.position);

		camDummy.eulerAngles = Vector3.zero;
		camMain.transform.localPosition = camLookAtVec * GameSave.data.cameraZoomFactor;
		camMain.transform.LookAt(camDummy);
		camDummy.eulerAngles = new Vector3(0.0f, GameSave.data.cameraRotation, 0.0f);
		
		FakeGUI_UpdateInfo(false);
		FakeGUI_UpdateHealth();
		FakeGUI_UpdateMana();

		CreatureMgr.i.StartUpdate(false);

		if(GameSave.data.levelUp > 0) {
			GUIMgr.i.Enable(true);
		}

		// Restores the saved lock last, which also sets the focus button's visibility.
		LockCam(GameSave.data.cameraIsLocked);
	}

	#endregion

	#region OPTIONS
	
	/// <summary>
	/// Writes four space-separated fields: music on, chosen song, creature fast mode, sound on.
	/// Example: music on, random song, fast mode 0, sound off gives "1 0 0 0".
	/// </summary>
	public void SaveOptions() {
		string data = (musicActive ? "1" : "0") + " " + musicChosen + " " + creaturesFastMode + " " + (soundActive ? "1" : "0");
		
		PlayerPrefs.SetString("options", data);
	}
	
	/// <summary>
	/// Reads the fields in SaveOptions order; missing trailing fields get defaults, so the
	/// three-field default string leaves sound on. A stored song number overrides the free-version
	/// default from Awake.
	/// </summary>
	public void LoadOptions() {
		string data = PlayerPrefs.GetString("options", (version != Version.Full) ? "1 1 0" : "1 0 0");	// music active by default - song 1 in a free version, random in the full one
		string[] split = data.Split(Helpers.spaceSplitter);
		int i = 0;
		musicActive = (split.Length >= 1) ? (split[i++] == "1") : true;	// music active by default
		musicChosen = (split.Length >= 2) ? int.Parse(split[i++]) : 0;	// all tracks are played
		creaturesFastMode = (split.Length >= 3) ? int.Parse(split[i++]) : 0;
		soundActive = (split.Length >= 4) ? (split[i++] == "1") : true;	// sound active by default
	}

	#endregion

	/// <summary>
	/// Saves the game state once more when the application quits.
	/// </summary>
	private void OnApplicationQuit()
    {
		GameSave.Save();
	}
}
