// Part of the plain stand-in for the Unity engine: Camera (perspective or orthographic projection by the real math; it renders
// nothing).
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public partial class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0, 0, 1, 1);
		public bool orthographic;
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in StandIn.objects)
					if (go.tag == "MainCamera" && go.activeInHierarchy)
						foreach (Camera c in go.GetComponents<Camera>())
							if (c.enabled)
								return c;
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}

		public static int allCamerasCount
		{
			get { return allCameras.Length; }
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		/// <summary>
		/// aspect is read-only here and always comes from the pixel rect, or from the screen when
		/// that rect has no height. Unity also lets aspect be set, and the set value then overrides
		/// the computed one.
		/// </summary>
		public float aspect
		{
			get { return pixelRect.height > 0 ? pixelRect.width / pixelRect.height : (float)Screen.width / Screen.height; }
		}

		// Camera space looks down +z (left-handed); the screen has its origin at the bottom left of the camera's pixel rect.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			if (orthographic)
				return new Vector3(0.5f + local.x / (orthographicSize * aspect) * 0.5f, 0.5f + local.y / orthographicSize * 0.5f, local.z);
			float halfHeight = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * aspect;
			return new Vector3(0.5f + local.x / (local.z * halfWidth) * 0.5f, 0.5f + local.y / (local.z * halfHeight) * 0.5f, local.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			if (orthographic)
				return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2 * orthographicSize * aspect, (position.y - 0.5f) * 2 * orthographicSize, position.z);
			Ray ray = ViewportPointToRay(position);
			float along = Vector3.Dot(ray.direction, transform.forward);
			// z is the distance from the camera's plane
			return transform.position + ray.direction * (position.z / along);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			if (orthographic)
				return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
			float halfHeight = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * aspect;
			float x = (position.x - 0.5f) * 2;
			float y = (position.y - 0.5f) * 2;
			Vector3 direction = transform.rotation * new Vector3(x * halfWidth, y * halfHeight, 1f);
			return new Ray(transform.position + direction * nearClipPlane, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}

	public static partial class Gizmos
	{
		public static Color color = Color.white;

		/// <summary>
		/// Every Gizmos draw call has an empty body and draws nothing. Unity draws these shapes in
		/// the Scene view.
		/// </summary>
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}
}
