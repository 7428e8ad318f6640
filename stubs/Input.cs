// Stand-in for the engine's touch input and screen, fed by the host, written from what the game's
// scripts call. Not the engine's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; }
		public static int height { get; set; }
		public static float dpi { get; set; }
		public static ScreenOrientation orientation { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
	}

	/// <summary>
	/// The touches of this frame, set by the host. The mouse follows the first touch, as on a
	/// phone.
	/// </summary>
	public static class Input
	{
		static readonly List<Touch> touches = new List<Touch>();
		static readonly SortedDictionary<int, Touch> next = new SortedDictionary<int, Touch>();
		static bool axesReset;

		public static DeviceOrientation deviceOrientation { get; set; }

		public static int touchCount { get { return touches.Count; } }

		public static Touch GetTouch(int index) { return touches[index]; }

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && !axesReset && touches.Count > 0 && touches[0].phase == TouchPhase.Began;
		}

		public static bool GetMouseButton(int button) { return button == 0 && !axesReset && touches.Count > 0; }

		public static void ResetInputAxes() { axesReset = true; }

		/// <summary>The host's touch for finger F from the next frame on.</summary>
		public static void SetTouch(int fingerId, TouchPhase phase, Vector2 position)
		{
			next[fingerId] = new Touch { fingerId = fingerId, phase = phase, position = position };
		}

		/// <summary>
		/// Makes the host's touches this frame's; a touch that began or moved stays on as
		/// stationary, and an ended one is gone a frame later.
		/// </summary>
		internal static void BeginFrame()
		{
			axesReset = false;
			touches.Clear();
			touches.AddRange(next.Values);
			foreach (Touch t in touches) {
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) next.Remove(t.fingerId);
				else next[t.fingerId] = new Touch { fingerId = t.fingerId, phase = TouchPhase.Stationary, position = t.position };
			}
			if (touches.Count > 0) mousePosition = touches[0].position;
		}
	}
}
