// Part of the plain stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		/// <summary>
		/// Keeps Unity's object model over StandIn.objects: every GameObject registers there when
		/// built and owns a component list whose first entry is its Transform. Object's == and bool
		/// treat destroyed objects as null. OnEnable, OnDisable and OnDestroy go out through
		/// StandIn by method name.
		/// </summary>
		string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value ?? string.Empty; }
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other == null)
				return IsNull(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>
		/// Takes effect at once, children first, with OnDisable and OnDestroy called inside this
		/// call, unlike Unity, which delays the destruction until after the current update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj))
				return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
					Destroy(child.gameObject);
				go.transform.SetParent(null, true);
				foreach (Component c in go.components.ToArray())
					DestroyComponent(c);
				StandIn.objects.Remove(go);
			}
			else if (component is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted.");
				return;
			}
			else if (component != null)
			{
				DestroyComponent(component);
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component component)
		{
			Behaviour behaviour = component as Behaviour;
			if (behaviour != null && behaviour.awakened && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
				StandIn.Call(behaviour, "OnDisable");
			if (behaviour != null && behaviour.awakened)
				StandIn.Call(behaviour, "OnDestroy");
			if (!(component is Transform))
				component.gameObject.components.Remove(component);
			component.destroyed = true;
		}

		public static Object Instantiate(Object original)
		{
			return StandIn.Clone(original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = StandIn.Clone(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : (copy as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)StandIn.Clone(original);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in StandIn.objects.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}
	}

	public partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool activeSelfValue = true;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			StandIn.objects.Add(this);
			AddComponentInternal(typeof(Transform));
		}

		public GameObject(string name, params Type[] types) : this(name)
		{
			foreach (Type type in types)
				AddComponent(type);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelfValue || destroyed)
					return false;
				Transform parent = transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue)
				return;
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive)
				StandIn.ActivationChanged(this, isActive);
		}

		internal Component AddComponentInternal(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			StandIn.SerializationDefaults(component);
			return component;
		}

		public Component AddComponent(Type type)
		{
			Component component = AddComponentInternal(type);
			StandIn.ComponentAdded(component);
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (c.GetType().Name == type)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(transform, includeInactive, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
				return;
			found.AddRange(t.gameObject.components.OfType<T>());
			foreach (Transform child in t.children)
				CollectInChildren(child, includeInactive, found);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				// "/a/b" starts at a root object, "a/b" at any object called a
				bool fromRoot = name.StartsWith("/");
				string path = name.TrimStart('/');
				string first = path.Split('/')[0];
				foreach (GameObject go in StandIn.objects.ToArray())
				{
					if ((!fromRoot || go.transform.parent == null) && go.name == first && go.activeInHierarchy)
					{
						Transform found = path == first ? go.transform : go.transform.Find(path.Substring(first.Length + 1));
						if (found != null && found.gameObject.activeInHierarchy)
							return found.gameObject;
					}
				}
				return null;
			}
			foreach (GameObject go in StandIn.objects.ToArray())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		// Unity 4 shortcuts
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
	}

	public partial class Component : Object
	{
		GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set { if (owner != null) owner.name = value; else base.name = value; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

		// Unity 4 shortcuts
		public Collider collider { get { return owner.collider; } }
		public Renderer renderer { get { return owner.renderer; } }
		public AudioSource audio { get { return owner.audio; } }
		public Camera camera { get { return owner.camera; } }
		public Light light { get { return owner.light; } }
		public ParticleEmitter particleEmitter { get { return owner.particleEmitter; } }
	}

	public partial class Behaviour : Component
	{
		bool enabledValue = true;
		internal bool awakened;
		internal bool started;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (value == enabledValue)
					return;
				enabledValue = value;
				if (awakened && gameObject.activeInHierarchy)
					StandIn.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StandIn.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = StandIn.FindMethod(GetType(), methodName);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StandIn.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			StandIn.StopCoroutines(this, methodName);
		}
	}

	public partial class YieldInstruction
	{
	}

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal object waitingFor;
		internal bool done;
		internal int lastStep;
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction
	{
	}

	public partial class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
