// Stand-in for the tweening script the game calls (iTween), written from its callers: each tween
// is a component that runs frame by frame over its time after its delay and ends exactly on its
// target. Not the original script.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInCirc, easeOutCirc, easeInOutQuad }

	enum Kind { Move, Rotate, Scale, Audio }

	Kind kind;
	Vector3 from, to;
	float fromVolume, toVolume;
	float time = 1f, delay, elapsed;
	/// <summary>
	/// Tweens default to linear easing here, and only four ease types exist. iTween's default ease
	/// type is easeOutExpo.
	/// </summary>
	EaseType ease = EaseType.linear;
	bool begun;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		// An odd trailing argument is silently dropped here. iTween's Hash logs an error for an
		// odd count and returns null.
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	static iTween Launch(GameObject target, Kind kind, Hashtable args)
	{
		foreach (iTween old in target.GetComponents<iTween>()) {
			if (old.kind == kind) Destroy(old);
		}
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		if (args.ContainsKey("time")) t.time = System.Convert.ToSingle(args["time"]);
		if (args.ContainsKey("delay")) t.delay = System.Convert.ToSingle(args["delay"]);
		if (args.ContainsKey("easetype")) t.ease = (EaseType)args["easetype"];
		if (args.ContainsKey("position")) t.to = (Vector3)args["position"];
		if (args.ContainsKey("rotation")) t.to = (Vector3)args["rotation"];
		if (args.ContainsKey("scale")) t.to = (Vector3)args["scale"];
		if (args.ContainsKey("volume")) t.toVolume = System.Convert.ToSingle(args["volume"]);
		return t;
	}

	/// <summary>Puts the object at the given position at once and moves it back to where it was.</summary>
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Vector3 home = target.transform.position;
		iTween t = Launch(target, Kind.Move, args);
		target.transform.position = t.to;
		t.to = home;
	}

	public static void MoveFrom(GameObject target, Vector3 position, float time)
	{
		MoveFrom(target, Hash("position", position, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }

	/// <summary>Tweens the volume of the object's AudioSource.</summary>
	public static void AudioTo(GameObject target, Hashtable args) { Launch(target, Kind.Audio, args); }

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) Destroy(t);
	}

	void Begin()
	{
		begun = true;
		switch (kind) {
		case Kind.Move: from = transform.position; break;
		case Kind.Rotate: from = transform.eulerAngles; break;
		case Kind.Scale: from = transform.localScale; break;
		case Kind.Audio: fromVolume = audio != null ? audio.volume : 0f; break;
		}
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		if (!begun) Begin();
		float p = time > 0f ? (elapsed - delay) / time : 1f;
		if (p >= 1f) {
			Apply(1f);
			Destroy(this);
		} else {
			Apply(Ease(p));
		}
	}

	void Apply(float f)
	{
		switch (kind) {
		case Kind.Move:
			transform.position = f >= 1f ? to : from + (to - from) * f;
			break;
		case Kind.Rotate:
			transform.eulerAngles = f >= 1f ? to : new Vector3(Angle(from.x, to.x, f), Angle(from.y, to.y, f), Angle(from.z, to.z, f));
			break;
		case Kind.Scale:
			transform.localScale = f >= 1f ? to : from + (to - from) * f;
			break;
		case Kind.Audio:
			if (audio != null) audio.volume = fromVolume + (toVolume - fromVolume) * f;
			break;
		}
	}

	/// <summary>Turns the shorter way from a to b.</summary>
	static float Angle(float a, float b, float f)
	{
		float d = ((b - a) % 360f + 540f) % 360f - 180f;
		return a + d * f;
	}

	float Ease(float p)
	{
		switch (ease) {
		case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - p * p);
		case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (p - 1f) * (p - 1f));
		case EaseType.easeInOutQuad: return p < 0.5f ? 2f * p * p : -1f + (4f - 2f * p) * p;
		default: return p;
		}
	}
}
