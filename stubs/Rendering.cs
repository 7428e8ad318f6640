// Stand-in for the engine's meshes, materials, textures, lights, GUI texts and camera, written
// from what the game's scripts call. Nothing is drawn. Not the engine's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Vector3[] normals = new Vector3[0];
		Bounds meshBounds;

		/// <summary>
		/// Only RecalculateBounds sets this box. Unity also recomputes a mesh's bounds when its
		/// triangles are assigned, and exposes bounds publicly.
		/// </summary>
		internal Bounds bounds { get { return meshBounds; } }

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) {
				meshBounds = new Bounds();
				return;
			}
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices) {
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			meshBounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>
		/// Reading mesh returns the shared mesh itself. Unity's MeshFilter.mesh makes and returns a
		/// copy of its own on first read.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Font : Object
	{
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text) { content = text; }

		public string text { get { return content; } }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			foreach (KeyValuePair<string, Color> c in source.colors) colors[c.Key] = c.Value;
		}

		public void SetColor(string propertyName, Color c) { colors[propertyName] = c; }
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
		bool ownMaterial;
		bool isEnabled = true;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

		/// <summary>A copy of its own, made on first read.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial) {
					sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = false;
			}
		}

		/// <summary>The world box of the mesh on the same object (its RecalculateBounds box), or a point at its position.</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mf.sharedMesh.bounds;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++) {
					Vector3 corner = local.center + Vector3.Scale(local.size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
					Vector3 w = transform.TransformPoint(corner);
					min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
					max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal override void OnCloned() { ownMaterial = false; }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		/// <summary>
		/// Exactly two points are kept, with no way to change the count as Unity's LineRenderer
		/// allows.
		/// </summary>
		internal readonly Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }

		public Vector3 GetPosition(int index) { return positions[index]; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIText : Behaviour
	{
		public string text = string.Empty;
		public Vector2 pixelOffset;
		public Font font;
		public int fontSize;
		public TextAnchor anchor;
		Material ownMaterial;

		/// <summary>A material of its own, made on first read.</summary>
		public Material material
		{
			get
			{
				if (ownMaterial == null) ownMaterial = new Material();
				return ownMaterial;
			}
			set { ownMaterial = value; }
		}

		internal override void OnCloned() { ownMaterial = ownMaterial != null ? new Material(ownMaterial) : null; }
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
	}

	public static class LayerMask
	{
		/// <summary>
		/// Unity's built-in layer names TransparentFX (1) and Water (4) are missing here, so both
		/// give -1.
		/// </summary>
		static readonly string[] names = { "Default", null, "Ignore Raycast", null, null, null, null, null, "Level", "Creatures", "Decorations", "Items", "Arrow" };

		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
	}

	/// <summary>A perspective camera: 60 degrees high, the screen's aspect.</summary>
	public class Camera : Behaviour
	{
		public Color backgroundColor;
		/// <summary>
		/// The field of view is fixed here. In Unity, fieldOfView is a settable property that
		/// defaults to 60.
		/// </summary>
		const float fieldOfView = 60f;

		/// <summary>
		/// Returns the first registered camera. Unity returns the first enabled camera tagged
		/// MainCamera.
		/// </summary>
		public static Camera main { get { return Engine.cameras.Count > 0 ? Engine.cameras[0] : null; } }

		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>Screen pixels, y up, and z the depth in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			if (Math.Abs(local.z) < 1e-6f) return new Vector3(0f, 0f, local.z);
			float nx = local.x / (local.z * TanHalf * Aspect);
			float ny = local.y / (local.z * TanHalf);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			float nx = s.x / Screen.width * 2f - 1f;
			float ny = s.y / Screen.height * 2f - 1f;
			Vector3 dir = new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f);
			// The ray starts at the camera's position here, not on the near clip plane as in
			// Unity.
			return new Ray(transform.position, transform.rotation * dir);
		}
	}
}
