// Part of the plain stand-in for the Unity engine: colliders and ray tests (a real ray test against the enabled
// colliders of active objects; nearest hit wins), Rigidbody (keeps its values; no simulation), and the
// rendering-only components, which keep what is set and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

		public static int NameToLayer(string name)
		{
			return name == "Default" ? 0 : -1;
		}
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = new RaycastHit();
			if (hits.Length == 0)
				return false;
			hitInfo = hits[0];
			return true;
		}

		public static bool Raycast(Ray ray, float maxDistance)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		// Every hit, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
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

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
		{
			return RaycastAll(ray, maxDistance, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
		}
	}

	public partial class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial material;

		public Rigidbody attachedRigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		// The collider's shape in its object's local space.
		protected virtual Bounds LocalBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.one); }
		}

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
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

	public partial class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		protected override Bounds LocalBounds
		{
			get
			{
				Vector3 size = Vector3.one * radius * 2;
				size[direction] = Mathf.Max(height, radius * 2);
				return new Bounds(center, size);
			}
		}
	}

	public partial class PhysicMaterial : Object
	{
	}

	public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }

	public partial class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;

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

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) { velocity += mode == ForceMode.VelocityChange ? force : force / mass * (mode == ForceMode.Impulse ? 1f : Time.fixedDeltaTime); }
		public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
		public void WakeUp() { }
	}

	public partial class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows;
		public bool receiveShadows;
		Material[] materialList = { new Material() };

		public Material material
		{
			get { return materialList.Length > 0 ? materialList[0] : null; }
			set { if (materialList.Length > 0) materialList[0] = value; else materialList = new[] { value }; }
		}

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

		public Material[] sharedMaterials
		{
			get { return materialList; }
			set { materialList = value; }
		}

		public bool isVisible
		{
			get { return enabled && gameObject.activeInHierarchy; }
		}

		// The mesh's bounds in world space (a blank mesh is the unit cube).
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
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
