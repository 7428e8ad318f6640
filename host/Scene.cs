// The scene the engine would load: the camera, the managers with their inspector fields, and blank
// placeholders for the art (textures, fonts, sounds, materials, prefab objects).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Scene
{
	public static string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

	static TextAsset Data(string file)
	{
		return new TextAsset(File.ReadAllText(Path.Combine(DataFolder, file))) { name = file };
	}

	/// <summary>The data lines of a definitions file: no comments, no empty lines.</summary>
	static List<string> DataLines(TextAsset t)
	{
		return t.text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#').ToList();
	}

	static Texture2D Picture(string name, int w, int h) { return new Texture2D(w, h) { name = name }; }

	static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false); }

	static Material Mat(string name, Color c) { return new Material { name = name, color = c, mainTexture = Picture(name, 512, 512) }; }

	static Mesh Box(float w, float h, float d)
	{
		Mesh m = new Mesh { name = "Box" };
		List<Vector3> v = new List<Vector3>();
		for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) == 0 ? -w / 2 : w / 2, (i & 2) == 0 ? 0f : h, (i & 4) == 0 ? -d / 2 : d / 2));
		m.vertices = v.ToArray();
		m.triangles = new int[] { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
		m.RecalculateBounds();
		return m;
	}

	/// <summary>A placeholder object: a box renderer, a collider on its root when asked for.</summary>
	static GameObject Prop(string name, Color c, float height, bool collider)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = Box(0.6f, height, 0.6f);
		go.AddComponent<MeshRenderer>().sharedMaterial = Mat(name, c);
		if (collider) {
			BoxCollider b = go.AddComponent<BoxCollider>();
			b.center = new Vector3(0f, height * 0.5f, 0f);
			b.size = new Vector3(0.8f, height, 0.8f);
		}
		return go;
	}

	static Light LightChild(GameObject parent, float range, float intensity)
	{
		GameObject l = new GameObject(parent.name + " Light");
		l.transform.parent = parent.transform;
		l.transform.localPosition = new Vector3(0f, 1f, 0f);
		Light light = l.AddComponent<Light>();
		light.range = range;
		light.intensity = intensity;
		light.color = new Color(1f, 0.8f, 0.5f);
		return light;
	}

	static T Manager<T>(string name) where T : MonoBehaviour
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static GUITexture StickButton(string name, float x, float y)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0f);
		go.transform.localScale = new Vector3(0.12f, 0.12f, 0f);
		GUITexture t = go.AddComponent<GUITexture>();
		t.texture = Picture(name, 128, 128);
		return t;
	}

	static GUIText Text(string name)
	{
		GameObject go = new GameObject(name);
		return go.AddComponent<GUIText>();
	}

	/// <summary>Builds the scene; the managers wake in the engine's order, the GUI before the game.</summary>
	public static void Build(Version version)
	{
		Screen.width = 1024;
		Screen.height = 768;
		Screen.dpi = 132;

		new GameObject("Main Camera").AddComponent<Camera>();

		TextAsset creatures = Data("creatures.txt"), decorations = Data("decorations.txt"), items = Data("items.txt"), help = Data("help.txt");
		int creatureCount = int.Parse(DataLines(creatures)[0].Split(' ')[0]);
		List<string> decorationLines = DataLines(decorations).Skip(1).ToList();
		int pictureCount = DataLines(items).Skip(1).Max(l => int.Parse(l.Split(' ')[1])) + 1;

		// --- SOUND ---
		SoundMgr sound = Manager<SoundMgr>("SoundMgr");
		sound.gameObject.AddComponent<AudioSource>();
		sound.error = Clip("error", 0.3f);
		sound.levelUp = Clip("levelUp", 1f);
		sound.creatureSounds = new CreatureSoundCollection[creatureCount];
		for (int i = 0; i < creatureCount; i++) {
			sound.creatureSounds[i] = new CreatureSoundCollection { walk = Clip("walk" + i, 0.2f), hit = new AudioClip[] { Clip("hit" + i + "a", 0.3f), Clip("hit" + i + "b", 0.3f) } };
		}
		sound.decoUse = Enum.GetNames(typeof(DecorationType)).Select(n => Clip("use" + n, 0.5f)).ToArray();
		sound.itemUse = Enumerable.Range(0, pictureCount).Select(n => Clip("item" + n, 0.4f)).ToArray();
		sound.inventoryPutIn = Clip("inventoryPutIn", 0.2f);
		sound.inventoryDrop = Clip("inventoryDrop", 0.2f);
		sound.cardDrop = Clip("cardDrop", 0.2f);
		sound.fightMiss = new AudioClip[] { Clip("fightMiss1", 0.2f), Clip("fightMiss2", 0.2f) };
		sound.fightNoDamage = new AudioClip[] { Clip("fightNoDamage1", 0.2f), Clip("fightNoDamage2", 0.2f) };

		// --- GUI ---
		GUIMgr gui = Manager<GUIMgr>("GUIMgr");
		gui.PCSmall = gui.iPhoneNormalSmall = gui.iPhoneRetinaSmall = new Font { name = "Small" };
		gui.PCBig = gui.iPhoneNormalBig = gui.iPhoneRetinaBig = new Font { name = "Big" };
		gui.windowStyle = new GUIStyle { padding = new RectOffset(8, 8, 8, 8) };
		gui.buttonStyle = new GUIStyle();
		gui.itemStyle = new GUIStyle();
		gui.itemStyle.active.background = Picture("itemPressed", 64, 64);
		gui.labelStyle = new GUIStyle();
		gui.infoStyle = new GUIStyle();
		gui.deathStyle = new GUIStyle();
		gui.dialogStyle = new GUIStyle();
		gui.helpStyle = new GUIStyle();
		gui.importantStyle = new GUIStyle();
		gui.messageStyle = new GUIStyle();
		gui.deadPitman = Picture("death picture", 400, 300);
		gui.startPitman = Picture("start picture", 300, 400);
		gui.finalPitman = new Texture2D[] { Picture("end picture 1", 960, 640), Picture("end picture 2", 960, 640), Picture("end picture 3", 960, 640) };
		gui.healthAndMana = Enumerable.Range(0, 6).Select(n => Picture("bar" + n, 256, 32)).ToArray();
		gui.helpText = gui.helpTextForIPad = help;
		int helpPages = HelpPages(help);
		gui.helpScreenshots = Enumerable.Range(0, helpPages).Select(n => Picture("help picture " + (n + 1), 480, 320)).ToArray();

		// --- GAME ---
		GameMgr game = Manager<GameMgr>("GameMgr");
		game.version = version;
		game.versionName = "v1.0";
		game.musicAudioSource = new GameObject("Music").AddComponent<AudioSource>();
		game.songs = Enumerable.Range(1, 4).Select(n => Clip("song" + n, 120f)).ToArray();
		game.songsVolume = new float[] { 0.8f, 0.8f, 0.8f, 0.8f };
		game.fakeGUItext = Text("Fake GUI Text");
		game.fakeGUItexture = new GameObject("Fake GUI Texture").AddComponent<GUITexture>();
		game.fakeGUImessage = Text("Fake GUI Message");
		game.fakeGUIbuttonCameraMove = StickButton("Move Stick", 0.1f, 0.15f).transform;
		game.fakeGUIbuttonCameraRotate = StickButton("Rotate Stick", 0.9f, 0.15f).transform;
		game.fakeGUIbuttonCameraFocus = StickButton("Focus Button", 0.1f, 0.4f).transform;
		game.fakeGUIbuttonCameraFocusHoverTexture = Picture("Focus Hover", 128, 128);

		// --- CARDS ---
		CardMgr cards = Manager<CardMgr>("CardMgr");
		cards.cardTemplatesData = new TextAsset[] { Data("level1.txt"), Data("level2.txt") };
		cards.materials = new Material[] { Mat("dungeon stone", Color.white), Mat("vault stone", Color.white) };

		// --- CREATURES ---
		CreatureMgr creatureMgr = Manager<CreatureMgr>("CreatureMgr");
		creatureMgr.creatureDefinitions = creatures;
		creatureMgr.creatureObjects = new GameObject[creatureCount];
		for (int i = 0; i < creatureCount; i++) {
			GameObject c = Prop("Creature " + i, Color.white, 0.9f, true);
			LightChild(c, 4f, 0.5f);
			creatureMgr.creatureObjects[i] = c;
		}
		creatureMgr.pathMaterial = Mat("path", Color.white);
		creatureMgr.pathMaterialGood = Mat("path good", Color.green);
		creatureMgr.pathMaterialBad = Mat("path bad", Color.red);
		GameObject lineOfSight = new GameObject("Line Of Sight");
		creatureMgr.lineOfSight = lineOfSight.AddComponent<LineRenderer>();
		creatureMgr.shieldEffect = Prop("Shield Effect", Color.cyan, 1f, false);
		creatureMgr.poisonEffect = Prop("Poison Effect", Color.green, 1f, false);
		creatureMgr.poisonCloudEffect = Prop("Poison Cloud", Color.green, 1f, false);
		creatureMgr.invisibilityEffect = Prop("Invisibility Effect", Color.white, 1f, false);
		creatureMgr.shadow = Prop("Shadow", Color.black, 0.01f, false);
		GameObject arrow = new GameObject("Arrow Template");
		GameObject arrowBody = Prop("Arrow Body", Color.white, 0.3f, true);
		arrowBody.transform.parent = arrow.transform;
		arrowBody.AddComponent<Arrow>().color = Color.yellow;
		OscillateBetween sway = arrowBody.AddComponent<OscillateBetween>();
		sway.target = new Vector3(0f, 0f, 0.3f);
		sway.seconds = 1f;
		creatureMgr.arrowTemplate = arrow;

		// --- DECORATIONS ---
		DecorationMgr decorationMgr = Manager<DecorationMgr>("DecorationMgr");
		decorationMgr.decorationDefinitions = decorations;
		decorationMgr.decorationObjects = new GameObject[decorationLines.Count];
		for (int i = 0; i < decorationLines.Count; i++) {
			DecorationType type = (DecorationType)int.Parse(decorationLines[i].Split(' ')[1]);
			GameObject d = Prop("Decoration " + i, Color.white, 1f, true);
			if (type == DecorationType.Torch) {
				LightChild(d, 5f, 1f).gameObject.AddComponent<FlickerTorch>();
				FadeTorch fade = LightChild(d, 5f, 1f).gameObject.AddComponent<FadeTorch>();
				fade.speedRandomness = 0.2f;
			} else if (type == DecorationType.End) {
				LightChild(d, 6f, 1.5f);
				d.AddComponent<LightColor>();
				d.AddComponent<RotateAround>();
			}
			decorationMgr.decorationObjects[int.Parse(decorationLines[i].Split(' ')[0])] = d;
		}

		// --- ITEMS ---
		ItemMgr itemMgr = Manager<ItemMgr>("ItemMgr");
		itemMgr.itemDefinitions = items;
		itemMgr.itemObject = Prop("Item", Color.white, 0.1f, false);
		itemMgr.textures = Enumerable.Range(0, pictureCount).Select(n => Picture("item picture " + n, 64, 64)).ToArray();
		itemMgr.projectiles = new GameObject[] { Prop("Arrow Projectile", Color.white, 0.05f, false), Prop("Magic Projectile", Color.cyan, 0.2f, false) };

		// Awake, in the order the engine loads them.
		foreach (MonoBehaviour m in new MonoBehaviour[] { sound, gui, game, cards, creatureMgr, decorationMgr, itemMgr }) m.gameObject.SetActive(true);
	}

	/// <summary>The number of help pages over all topics, one picture each.</summary>
	static int HelpPages(TextAsset help)
	{
		string[] lines = help.text.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
		int topics = lines[0].Split('|').Length, line = 1, pages = 0;
		for (int t = 0; t < topics; t++) {
			int texts = lines[line++].Split('|').Length;
			for (int x = 0; x < texts; x++) {
				int n = int.Parse(lines[line++].Trim());
				pages += n;
				line += n;
			}
		}
		return pages;
	}
}
