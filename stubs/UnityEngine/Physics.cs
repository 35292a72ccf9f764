// Part of the plain stand-in for the Unity engine: colliders and ray tests (a real ray test against the enabled
// colliders of active objects; nearest hit wins), Rigidbody (no simulation), and renderers, which keep what is
// set and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics
	{
		const int DefaultRaycastLayers = ~4;

		// The nearest hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			RaycastHit[] hits = RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		// Every hit, nearest first.
		static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject go in StandIn.objects.ToArray())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (Collider collider in go.GetComponents<Collider>())
				{
					RaycastHit hit;
					if (collider.enabled && collider.Raycast(ray, out hit, maxDistance))
						hits.Add(hit);
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		// The world-space box around a local box.
		internal static Bounds ToWorld(Transform transform, Bounds local)
		{
			Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
				world.Encapsulate(transform.TransformPoint(corner));
			}
			return world;
		}
	}

	public partial class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// The collider's shape in its object's local space.
		protected virtual Bounds LocalBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.one); }
		}

		public Bounds bounds
		{
			get
			{
				return Physics.ToWorld(transform, LocalBounds);
			}
		}

		// The ray is taken into the object's local space, where the shape is an axis-aligned box.
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Vector3 origin = transform.InverseTransformPoint(ray.origin);
			Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
			float localDistance;
			if (direction.sqrMagnitude == 0 || !LocalBounds.IntersectRay(new Ray(origin, direction), out localDistance))
				return false;
			Vector3 point = transform.TransformPoint(origin + direction.normalized * localDistance);
			float distance = Vector3.Distance(ray.origin, point);
			if (Vector3.Dot(point - ray.origin, ray.direction) < 0 || distance > maxDistance)
				return false;
			// The hit normal here is the reversed ray direction, not the surface normal that Unity
			// reports.
			hitInfo = new RaycastHit { point = point, distance = distance, normal = -ray.direction, collider = this };
			return true;
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		protected override Bounds LocalBounds
		{
			get { return new Bounds(center, size); }
		}
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		protected override Bounds LocalBounds
		{
			get { return new Bounds(center, Vector3.one * radius * 2); }
		}

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Vector3 scale = transform.lossyScale;
			float worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
			Vector3 c = transform.TransformPoint(center);
			Vector3 toCenter = c - ray.origin;
			float along = Vector3.Dot(toCenter, ray.direction);
			float squared = toCenter.sqrMagnitude - along * along;
			float r2 = worldRadius * worldRadius;
			if (squared > r2)
				return false;
			float half = Mathf.Sqrt(r2 - squared);
			// A ray starting inside the sphere hits its far side here. Unity reports no hit from a
			// collider that contains the ray's origin.
			float distance = along - half >= 0 ? along - half : along + half;
			if (distance < 0 || distance > maxDistance)
				return false;
			Vector3 point = ray.GetPoint(distance);
			hitInfo = new RaycastHit { point = point, distance = distance, normal = (point - c).normalized, collider = this };
			return true;
		}
	}

	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;

		/// <summary>
		/// Rays hit this mesh's bounding box here, not its triangles as in Unity.
		/// </summary>
		protected override Bounds LocalBounds
		{
			get
			{
				if (sharedMesh != null)
					return sharedMesh.bounds;
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
			}
		}
	}

	public partial class Rigidbody : Component
	{
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		/// <summary>
		/// This moves the transform at once. Unity applies MovePosition during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}
	}

	public partial class Renderer : Component
	{
		public bool enabled = true;
		Material[] materialList = { new Material() };

		public Material material
		{
			get { return materialList.Length > 0 ? materialList[0] : null; }
			set { if (materialList.Length > 0) materialList[0] = value; else materialList = new[] { value }; }
		}

		/// <summary>
		/// This is the same object as material here. In Unity, reading material gives the renderer
		/// its own copy, so material and sharedMaterial then differ.
		/// </summary>
		public Material sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}

		public Material[] materials
		{
			get { return materialList; }
			set { materialList = value; }
		}

		// The mesh's bounds in world space (a blank mesh is the unit cube).
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				return Physics.ToWorld(transform, local);
			}
		}
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get { return sharedMesh ?? (sharedMesh = new Mesh()); }
			set { sharedMesh = value; }
		}
	}
}
