// Part of the plain stand-in for the Unity engine: what Unity's player does (scene loading, the player loop,
// coroutines, message calls, the serializer's defaults, Instantiate). Not a Unity API: the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class StandIn
	{
		public static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static List<Behaviour> pendingAwake;
		static string pendingScene;
		static AsyncOperation pendingOperation;
		static float pendingTime;

		// How long a scene takes to load in the background (LoadLevelAsync); LoadLevel loads at the end of the frame.
		public static float asyncLoadSeconds = 3f;

		// Each Debug.Log line goes here; the host prints it.
		public static Action<string> Log = Console.WriteLine;
		public static bool quitting { get; private set; }
		public static string sceneName = string.Empty;

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		public static bool HasScene(string name)
		{
			return scenes.ContainsKey(name);
		}

		// Drops every object and coroutine (between tests).
		public static void Clear()
		{
			DestroyScene();
			quitting = false;
			pendingScene = null;
			sceneName = string.Empty;
		}

		internal static void RequestLoad(string name, AsyncOperation operation)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.Log("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingScene = name;
			pendingOperation = operation;
			pendingTime = Time.time + (operation == null ? 0f : asyncLoadSeconds);
		}

		static void DestroyScene()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null)
					Object.Destroy(go);
			coroutines.RemoveAll(c => c.owner == null);
		}

		// Loads a scene at once: the old scene's objects go, the builder makes the new ones, then their Awakes run.
		public static void LoadScene(string name)
		{
			DestroyScene();
			sceneName = name;
			Log("[scene] " + name);
			pendingAwake = new List<Behaviour>();
			try
			{
				scenes[name]();
			}
			finally
			{
				List<Behaviour> awake = pendingAwake;
				pendingAwake = null;
				foreach (Behaviour behaviour in awake)
					Awake(behaviour);
			}
		}

		internal static void ComponentAdded(Component component)
		{
			Behaviour behaviour = component as Behaviour;
			if (behaviour == null)
				return;
			if (pendingAwake != null)
				pendingAwake.Add(behaviour);
			else
				Awake(behaviour);
		}

		static void Awake(Behaviour behaviour)
		{
			if (behaviour.awakened || behaviour.destroyed || !behaviour.gameObject.activeInHierarchy)
				return;
			behaviour.awakened = true;
			Call(behaviour, "Awake");
			if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
				Call(behaviour, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			foreach (Behaviour behaviour in go.GetComponentsInChildren<Behaviour>(true))
			{
				if (!behaviour.gameObject.activeInHierarchy && active)
					continue;
				if (!behaviour.awakened)
				{
					if (active && pendingAwake == null)
						Awake(behaviour);
				}
				else if (behaviour.enabled)
					Call(behaviour, active ? "OnEnable" : "OnDisable");
			}
		}

		// One frame of Unity's player loop.
		public static void Frame()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (Behaviour behaviour in LiveBehaviours())
			{
				if (!behaviour.started && Alive(behaviour))
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}
			}
			// FixedUpdate runs exactly once per frame here, between Start and Update, unlike
			// Unity, which runs it on its own fixed timestep, so a frame can have none, one or
			// several FixedUpdate calls.
			ForEach("FixedUpdate");
			MouseEvents();
			ForEach("Update");
			StepCoroutines(false);
			ForEach("LateUpdate");
			GUI.BeginFrame();
			GUI.DrawTexts();
			ForEach("OnGUI");
			StepCoroutines(true);
			AudioSource.AdvanceAll(Time.deltaTime);
			if (pendingScene != null && Time.time >= pendingTime)
			{
				string name = pendingScene;
				AsyncOperation operation = pendingOperation;
				pendingScene = null;
				pendingOperation = null;
				LoadScene(name);
				if (operation != null)
					operation.isDone = true;
			}
		}

		static GameObject mouseTarget;

		// Unity's mouse events: OnMouseDown to the object whose collider is under the pointer (through the main camera),
		// OnMouseDrag to it while the button is held, OnMouseUp when it is let go.
		static void MouseEvents()
		{
			if (Input.GetMouseButtonDown(0))
			{
				RaycastHit hit;
				mouseTarget = Camera.main != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) ? hit.collider.gameObject : null;
				Send(mouseTarget, "OnMouseDown");
			}
			else if (Input.GetMouseButton(0))
				Send(mouseTarget, "OnMouseDrag");
			else if (Input.GetMouseButtonUp(0))
			{
				Send(mouseTarget, "OnMouseUp");
				mouseTarget = null;
			}
		}

		static void Send(GameObject target, string message)
		{
			if (target != null)
				foreach (Component component in target.components.ToArray())
					if (component is MonoBehaviour && Alive((Behaviour)component) && ((Behaviour)component).started)
						Call(component, message);
		}

		// Application.Quit, or the player closing the game.
		public static void Quit()
		{
			if (quitting)
				return;
			ForEach("OnApplicationQuit");
			PlayerPrefs.Save();
			quitting = true;
			Log("[quit]");
		}

		static bool Alive(Behaviour behaviour)
		{
			return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
		}

		static List<Behaviour> LiveBehaviours()
		{
			List<Behaviour> live = new List<Behaviour>();
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is MonoBehaviour && ((Behaviour)c).enabled)
							live.Add((Behaviour)c);
			return live;
		}

		static void ForEach(string message)
		{
			foreach (Behaviour behaviour in LiveBehaviours())
			{
				if (Alive(behaviour) && (behaviour.started || message == "OnApplicationQuit"))
					Call(behaviour, message);
				if (quitting)
					return;
			}
		}

		// The most derived method of that name without parameters, public or not.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			methods[key] = found;
			return found;
		}

		// Calls a message method such as Awake or Update if the component has one; an exception is logged, as Unity does.
		internal static void Call(Component target, string name)
		{
			MethodInfo method = FindMethod(target.GetType(), name);
			if (method == null)
				return;
			try
			{
				object result = method.Invoke(target, null);
				if (result is IEnumerator && target is MonoBehaviour)
					StartCoroutine((MonoBehaviour)target, (IEnumerator)result, name);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.owner == owner && coroutine.methodName == methodName)
				{
					coroutine.done = true;
					coroutines.Remove(coroutine);
				}
			}
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.done || coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy)
				{
					coroutines.Remove(coroutine);
					continue;
				}
				if ((coroutine.waitingFor is WaitForEndOfFrame) != endOfFrame)
					continue;
				// yield return null resumes in the next frame
				if (!endOfFrame && coroutine.lastStep == Time.frameCount)
					continue;
				object waiting = coroutine.waitingFor;
				if (waiting is WaitForSeconds && Time.time < ((WaitForSeconds)waiting).seconds)
					continue;
				if (waiting is AsyncOperation && !((AsyncOperation)waiting).isDone)
					continue;
				if (waiting is Coroutine && !((Coroutine)waiting).done)
					continue;
				Step(coroutine);
			}
		}

		static void Step(Coroutine coroutine)
		{
			coroutine.lastStep = Time.frameCount;
			bool more;
			try
			{
				more = coroutine.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				coroutine.done = true;
				coroutines.Remove(coroutine);
				return;
			}
			object current = coroutine.routine.Current;
			if (current is WaitForSeconds)
				current = new WaitForSeconds(Time.time + ((WaitForSeconds)current).seconds);
			else if (current is IEnumerator)
				current = StartCoroutine(coroutine.owner, (IEnumerator)current, null);
			coroutine.waitingFor = current;
		}

		// What Unity's serializer gives a new component's public fields.
		internal static void SerializationDefaults(object target)
		{
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(field) || field.GetValue(target) != null)
						continue;
					Type type = field.FieldType;
					if (type == typeof(string))
						field.SetValue(target, string.Empty);
					else if (type.IsArray && type.GetArrayRank() == 1)
						field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
						field.SetValue(target, Activator.CreateInstance(type));
					else if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
						&& (type.IsSerializable || type == typeof(GUIStyle) || type == typeof(AnimationCurve)) && type.GetConstructor(Type.EmptyTypes) != null)
						field.SetValue(target, Activator.CreateInstance(type));
				}
			}
		}

		static bool Serialized(FieldInfo field)
		{
			// Only public fields count as serialized in this stub, unlike Unity, which also
			// serializes non-public fields marked with SerializeField, so such fields get no
			// default string, array, list or object here.
			return field.IsPublic && !field.IsStatic && !field.IsInitOnly && !field.IsNotSerialized;
		}

		// Instantiate: copies the hierarchy and the components' fields; references inside the copy point into the copy.
		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, original.GetType(), new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<Behaviour> awake = pendingAwake;
			pendingAwake = new List<Behaviour>();
			GameObject result;
			try
			{
				result = CloneObject(source, null, map);
				result.name = source.name + "(Clone)";
				foreach (KeyValuePair<object, object> pair in map.ToArray())
					if (pair.Key is Component && !(pair.Key is Transform))
						CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
			}
			finally
			{
				List<Behaviour> added = pendingAwake;
				pendingAwake = awake;
				foreach (Behaviour behaviour in added)
					ComponentAdded(behaviour);
			}
			return original is GameObject ? result : (Object)map[original];
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.transform.SetParent(parent, false);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			copy.SetActive(source.activeSelf);
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				Component added = copy.AddComponentInternal(c.GetType());
				map[c] = added;
				if (c is Behaviour)
					((Behaviour)added).enabled = ((Behaviour)c).enabled;
				ComponentAdded(added);
			}
			foreach (Transform child in source.transform.children)
				CloneObject(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				// Every instance field is copied, private and non-serialized ones included, unlike
				// Unity's Instantiate, which copies only serialized fields and leaves the rest at
				// the values the new component was constructed with; a List field is also left
				// pointing at the original's list, while Unity's clone gets a list of its own.
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (t == typeof(Component) || t == typeof(Behaviour))
						continue;
					object value = field.GetValue(from);
					// the copy has arrays of its own (a renderer's materials), as Unity's copy has
					if (value is Array)
						value = ((Array)value).Clone();
					object mapped;
					if (value != null && map.TryGetValue(value, out mapped))
						value = mapped;
					field.SetValue(to, value);
				}
			}
		}
	}
}
