// Stand-in for the engine's ray casts against mesh and box colliders, written from what the
// game's scripts call. Not the engine's code.
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public int triangleIndex;
	}

	public abstract class Collider : Component
	{
		internal abstract bool Cast(Ray ray, out RaycastHit hit);
	}

	/// <summary>Tests the triangles of its sharedMesh, placed by its transform.</summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override bool Cast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if (sharedMesh == null) return false;
			Vector3[] v = sharedMesh.vertices;
			int[] t = sharedMesh.triangles;
			float best = float.MaxValue;
			for (int i = 0; i + 2 < t.Length; i += 3) {
				Vector3 a = transform.TransformPoint(v[t[i]]);
				Vector3 b = transform.TransformPoint(v[t[i + 1]]);
				Vector3 c = transform.TransformPoint(v[t[i + 2]]);
				float d;
				if (Physics.Intersect(ray, a, b, c, out d) && d < best) {
					best = d;
					hit.triangleIndex = i / 3;
				}
			}
			if (best == float.MaxValue) return false;
			hit.collider = this;
			hit.distance = best;
			hit.point = ray.GetPoint(best);
			return true;
		}
	}

	/// <summary>Tests its box (center, size) in its object's space.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Cast(Ray ray, out RaycastHit hit)
		{
			// triangleIndex stays 0 for a box hit. Unity reports -1 for any collider that is not a
			// MeshCollider.
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
			float near = float.MinValue, far = float.MaxValue;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-9f) {
					if (os[i] < mins[i] || os[i] > maxs[i]) return false;
					continue;
				}
				float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far || far < 0f) return false;
			// A ray that starts inside the box hits at its own origin, at distance 0. Unity's ray
			// casts do not detect a collider that contains the ray's origin.
			Vector3 local = o + d * Math.Max(near, 0f);
			hit.collider = this;
			hit.point = transform.TransformPoint(local);
			hit.distance = Vector3.Distance(ray.origin, hit.point);
			return true;
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, maxDistance, layerMask);
		}

		/// <summary>The nearest hit among colliders on active objects whose layer is in the mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Engine.colliders) {
				if (c.destroyed || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Cast(ray, out h) && h.distance <= maxDistance && (!found || h.distance < hitInfo.distance)) {
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		/// <summary>Moller-Trumbore ray and triangle test; d is the distance along the ray.</summary>
		internal static bool Intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float d)
		{
			d = 0f;
			Vector3 e1 = b - a, e2 = c - a;
			Vector3 p = Vector3.Cross(ray.direction, e2);
			float det = Vector3.Dot(e1, p);
			// Only a flat determinant is rejected, so a triangle is hit from either side. Unity's
			// mesh collider queries skip back faces by default.
			if (Math.Abs(det) < 1e-9f) return false;
			float inv = 1f / det;
			Vector3 s = ray.origin - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0f || u > 1f) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(ray.direction, q) * inv;
			if (v < 0f || u + v > 1f) return false;
			d = Vector3.Dot(e2, q) * inv;
			return d >= 0f;
		}
	}
}
