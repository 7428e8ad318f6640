// Stand-in for the engine's sound, prefs, log and application calls, written from what the game's
// scripts call. Sounds print a line instead of playing. Not the engine's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	/// <summary>Each play prints one line naming the clip.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		bool playing;

		/// <summary>
		/// isPlaying stays true once Play has run in this stub, unlike Unity, where it turns false
		/// when the clip ends or is stopped.
		/// </summary>
		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			if (clip == null) return;
			playing = true;
			Console.WriteLine("[sound] " + clip.name);
		}

		/// <summary>
		/// The volume argument is ignored here and nothing plays, unlike Unity, which plays the
		/// clip at that volume.
		/// </summary>
		public void PlayOneShot(AudioClip c, float volumeScale) { Console.WriteLine("[sound] " + c.name); }

		public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { Console.WriteLine("[sound] " + c.name); }
	}

	/// <summary>
	/// Kept in a file, so saves and options survive a restart: the path is PLAYERPREFS_FILE, or
	/// playerprefs.txt in the working folder.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(p) ? "playerprefs.txt" : p;
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath)) {
					foreach (string line in File.ReadAllLines(FilePath)) {
						int tab = line.IndexOf('\t');
						if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					char c = s[++i];
					b.Append(c == 't' ? '\t' : (c == 'n' ? '\n' : c));
				} else {
					b.Append(s[i]);
				}
			}
			return b.ToString();
		}

		static void Write()
		{
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in Values) b.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, b.ToString());
		}

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }

		/// <summary>
		/// Each set rewrites the whole file at once in this stub, whereas Unity keeps changes in
		/// memory until PlayerPrefs.Save or quit.
		/// </summary>
		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Write();
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) Write();
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine("[log] " + message); }
		public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }
		public static void LogError(object message) { Console.WriteLine("[error] " + message); }
	}

	public static class Application
	{
		/// <summary>Prints the address and opens nothing.</summary>
		public static void OpenURL(string url) { Console.WriteLine("[open url] " + url); }
	}
}
