// Stands in for the Unity engine (UnityEngine): objects, GameObjects, components, transforms,
// behaviours with their messages, and coroutines. A plain stand-in: it renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		string _name;
		public HideFlags hideFlags;
		internal bool destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }

		/// <summary>Destroys the object at the end of the frame, as Unity does.</summary>
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj) && !UnityHost.destroyQueue.Contains(obj))
				UnityHost.destroyQueue.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go == null)
				return;
			while (!ReferenceEquals(go.transform.parent, null))
				go = go.transform.parent.gameObject;
			go.dontDestroy = true;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return base.Equals(other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true, dontDestroy, dying;

		public Transform transform { get; internal set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			UnityHost.objects.Add(this);
			foreach (var type in components)
				AddComponent(type);
		}

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy {
			get {
				return !destroyed && !dying && activeSelfFlag
					&& (ReferenceEquals(transform.parent, null) || transform.parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value || destroyed)
				return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			if (was != activeInHierarchy)
				UnityHost.SetActiveInHierarchy(this, !was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) {
				// Adding a RectTransform replaces the plain Transform, as in Unity.
				if (!type.IsInstanceOfType(transform))
					transform.ReplaceWith((Transform)Activator.CreateInstance(type, true));
				return transform;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			Attach(component);
			var behaviour = component as Behaviour;
			if (behaviour != null && activeInHierarchy)
				behaviour.Activate();
			return component;
		}

		internal void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if (component is Behaviour)
				UnityHost.behaviours.Add((Behaviour)component);
		}

		public T GetComponent<T>()
		{
			foreach (var component in components)
				if (component is T)
					return (T)(object)component;
			return default(T);
		}

		/// <summary>Finds an active GameObject by name, as Unity does.</summary>
		public static GameObject Find(string name)
		{
			// Only the object's own name is compared, so a path such as "Parent/Child" finds
			// nothing in this stub. Unity reads a name containing '/' as a path down the
			// hierarchy.
			foreach (var go in UnityHost.objects)
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		/// <summary>
		/// Calls the method by name (any access) on every MonoBehaviour of this object; an argument is
		/// converted to the parameter type when needed. Logs an error when nothing receives it.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (var component in components.ToArray()) {
				var behaviour = component as MonoBehaviour;
				if (behaviour == null)
					continue;
				var method = UnityHost.FindMethod(behaviour.GetType(), methodName, value == null ? 0 : 1);
				if (method == null)
					continue;
				received = true;
				UnityHost.Call(behaviour, method, value);
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public void SendMessage(string methodName, object value = null)
		{
			gameObject.SendMessage(methodName, value);
		}
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localEulerAngles;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		/// <summary>
		/// This stub ignores worldPositionStays and never changes localPosition, localEulerAngles
		/// or localScale. Unity, by default, adjusts the local values so that the world position,
		/// rotation and scale stay the same.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentTransform))
				return;
			bool was = gameObject.activeInHierarchy;
			if (!ReferenceEquals(parentTransform, null))
				parentTransform.children.Remove(this);
			parentTransform = parent;
			if (!ReferenceEquals(parent, null))
				parent.children.Add(this);
			if (was != gameObject.activeInHierarchy)
				UnityHost.SetActiveInHierarchy(gameObject, !was);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			// An index outside 0..childCount-1 throws ArgumentOutOfRangeException from the list in
			// this stub. Unity throws a UnityException reporting that the transform child is out
			// of bounds.
			return children[index];
		}

		/// <summary>Moves this transform to the end of its parent's children (drawn last).</summary>
		public void SetAsLastSibling()
		{
			if (ReferenceEquals(parentTransform, null)) {
				UnityHost.objects.Remove(gameObject);
				UnityHost.objects.Add(gameObject);
			} else {
				parentTransform.children.Remove(this);
				parentTransform.children.Add(this);
			}
		}

		internal void ReplaceWith(Transform other)
		{
			other.gameObject = gameObject;
			other.parentTransform = parentTransform;
			other.children = children;
			other.localPosition = localPosition;
			other.localEulerAngles = localEulerAngles;
			other.localScale = localScale;
			foreach (var child in children)
				child.parentTransform = other;
			if (!ReferenceEquals(parentTransform, null))
				parentTransform.children[parentTransform.children.IndexOf(this)] = other;
			gameObject.components[gameObject.components.IndexOf(this)] = other;
			gameObject.transform = other;
			destroyed = true;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin;
		public Vector2 anchorMax = Vector2.one;
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		internal bool awoken, enableCalled, started;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				if (gameObject != null && gameObject.activeInHierarchy) {
					if (value)
						Activate();
					else
						Deactivate();
				}
			}
		}

		public bool isActiveAndEnabled { get { return enableCalled; } }

		/// <summary>
		/// Awake once ever, followed by OnApplicationPause(false) as Unity sends it while a script
		/// initializes, then OnEnable when enabled and active in the hierarchy.
		/// </summary>
		internal void Activate()
		{
			if (!awoken) {
				awoken = true;
				UnityHost.Send(this, "Awake");
				var pause = this is MonoBehaviour && !destroyed ? UnityHost.FindMethod(GetType(), "OnApplicationPause", 1) : null;
				if (pause != null)
					UnityHost.Call(this, pause, false);
			}
			if (enabledFlag && !enableCalled && !destroyed && gameObject.activeInHierarchy) {
				enableCalled = true;
				UnityHost.Send(this, "OnEnable");
			}
		}

		internal void Deactivate()
		{
			if (enableCalled) {
				enableCalled = false;
				UnityHost.Send(this, "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the routine to its first yield now, then resumes it each frame after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return UnityHost.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			UnityHost.StopCoroutines(this);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done, endOfFrame;
		internal int resumeFrame;
		internal float resumeTime;
		internal Coroutine waitFor;
		internal CustomYieldInstruction custom;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return keepWaiting; }
		void IEnumerator.Reset() { }
	}

	/// <summary>Waits in real time, whatever the game time does.</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}
}
