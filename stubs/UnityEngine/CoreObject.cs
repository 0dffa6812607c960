// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): components on game objects, activation, messages by name, Destroy at the end of
// the frame, Instantiate as a deep copy of what the engine serializes, and the engine's null rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Internal;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int nextId;
		[NonSerialized] internal int instanceId = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] internal string objectName;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return objectName ?? ""; }
		internal virtual void SetName(string value) { objectName = value; }
		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return instanceId; }

		/// <summary>Destroys the object at the end of this frame.</summary>
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.QueueDestroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// For an object that has a parent, this stub marks its root to be kept, unlike Unity,
			// which keeps only root game objects and logs a warning for a child.
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			// The array is of the asked type, as the engine's is, so `as Transform[]` works.
			var array = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			found.CopyTo(array);
			return array;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, position, rotation); }

		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// An object on no game object is copied field for field, so its arrays, lists and
				// other reference fields stay shared with the original. Unity instead builds new
				// ones from the serialized data.
				var copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++nextId;
				copy.objectName = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Engine.building++;
			GameObject clone;
			try
			{
				clone = CloneTree(source, null, map);
				clone.name = source.name + "(Clone)";
				foreach (var pair in map.ToArray()) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
				if (position.HasValue) clone.transform.position = position.Value;
				if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			}
			finally { Engine.building--; }
			Engine.FlushAwake();
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name);
			map[source] = go;
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfField = source.activeSelfField;
			if (parent != null) { go.transform.parentField = parent; parent.children.Add(go.transform); }
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
				if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponentInternal(c.GetType());
			foreach (Transform child in source.transform.children.ToArray()) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>Copies the fields the engine serializes: public or [SerializeField], not [NonSerialized]; every field of the engine's own types.</summary>
		internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					// A backing field of an auto-property on the game's own types is never copied
					// here, even when marked [field: SerializeField]. Unity copies a backing field
					// marked that way.
					if (f.Name.EndsWith(">k__BackingField") && !engineType) continue;
					object value;
					if (CopyValue(f.GetValue(from), map, depth, out value)) f.SetValue(to, value);
				}
			}
		}

		static bool CopyValue(object v, Dictionary<object, object> map, int depth, out object result)
		{
			result = v;
			if (v == null || v is string) return true;
			if (v is Object uo) { object m; if (map.TryGetValue(uo, out m)) result = m; return true; }
			Type vt = v.GetType();
			if (vt.IsValueType) return true;
			if (depth > 7) return false;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e; if (CopyValue(a.GetValue(i), map, depth + 1, out e)) copy.SetValue(e, i); }
				result = copy;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v) { object e; CopyValue(item, map, depth + 1, out e); list.Add(e); }
				result = list;
				return true;
			}
			if (PlainSerializable(vt))
			{
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
				CopyFields(v, copy, map, depth + 1);
				result = copy;
				return true;
			}
			return false;
		}

		/// <summary>A [Serializable] type of the game or a library (not of the runtime), serialized field by field.</summary>
		internal static bool PlainSerializable(Type t)
		{
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System");
		}
	}

	/// <summary>Marks a non-public field that the engine serializes.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfField = true;
		[NonSerialized] internal bool isAsset;
		[NonSerialized] internal bool keepOnLoad;
		[NonSerialized] Transform transformField;
		/// <summary>
		/// Any string is taken as a tag in this stub, unlike Unity, where setting a tag that is not
		/// defined in the project's tag list throws.
		/// </summary>
		public string tag = "Untagged";
		int layerField;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		GameObject(string name, bool asset)
		{
			objectName = name;
			isAsset = asset;
			transformField = new Transform();
			transformField.gameObjectField = this;
			components.Add(transformField);
			if (!asset) Engine.objects.Add(this);
		}
		/// <summary>A game object outside the scene (a prefab or resource): no life cycle, not found by Find.</summary>
		internal static GameObject CreateAsset(string name) { return new GameObject(name, true); }

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return transformField; } }
		/// <summary>
		/// Any number is taken as a layer in this stub, unlike Unity, which accepts only 0 to 31
		/// and logs an error otherwise.
		/// </summary>
		public int layer { get { return layerField; } set { layerField = value; } }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset) return false;
				for (Transform t = transformField; t != null; t = t.parentField) if (!t.gameObjectField.activeSelfField) return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } }

		public void SetActive(bool value)
		{
			if (value == activeSelfField) return;
			bool parentActive = transformField.parentField == null || transformField.parentField.gameObject.activeInHierarchy;
			if (!value && parentActive && !isAsset) Engine.Deactivating(this);
			activeSelfField = value;
			if (value && activeInHierarchy) Engine.Activated(this);
		}

		public Component AddComponent(Type componentType) { return AddComponentInternal(componentType); }
		public T AddComponent<T>() where T : Component { return (T)AddComponentInternal(typeof(T)); }
		internal Component AddComponentInternal(Type type)
		{
			if (type == typeof(Transform)) return transformField;
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) SerializedDefaults(c, 0);
			c.gameObjectField = this;
			components.Add(c);
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.requiredType != null && GetComponent(r.requiredType) == null) AddComponentInternal(r.requiredType);
			if (activeInHierarchy) Engine.Added(c);
			return c;
		}

		/// <summary>As the engine serializes them, null public strings, arrays, lists and [Serializable] classes start empty.</summary>
		static void SerializedDefaults(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
					else if (depth < 7 && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && PlainSerializable(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object v = Activator.CreateInstance(ft);
						f.SetValue(o, v);
						SerializedDefaults(v, depth + 1);
					}
				}
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren<T>(typeof(T), includeInactive, list.Add);
			return list.ToArray();
		}
		public Component[] GetComponentsInChildren(Type t)
		{
			var list = new List<Component>();
			CollectInChildren<object>(t, false, x => list.Add((Component)x));
			// The array is of the asked type, so callers may cast it to that type's array.
			var array = (Component[])Array.CreateInstance(typeof(Component).IsAssignableFrom(t) ? t : typeof(Component), list.Count);
			list.CopyTo(array);
			return array;
		}
		void CollectInChildren<T>(Type type, bool includeInactive, Action<T> add)
		{
			if (destroyed || (!includeInactive && !activeInHierarchy && !isAsset && !transformField.root.gameObject.isAsset)) return;
			if (!includeInactive && !activeSelfField) return;
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) add((T)(object)c);
			foreach (Transform child in transformField.children.ToArray()) child.gameObject.CollectInChildren(type, includeInactive, add);
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for (; i >= 0 && t.parentField != null && t.parentField.name == parts[i]; i--) t = t.parentField;
				if (i < 0 && (!name.StartsWith("/") || t.parentField == null)) return go;
			}
			return null;
		}

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = activeInHierarchy && Engine.Deliver(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null); }
		/// <summary>
		/// This stub never reports a missing receiver for BroadcastMessage. Unity's default
		/// RequireReceiver option logs an error when nothing in the hierarchy takes the message.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter)
		{
			if (!activeInHierarchy) return;
			Engine.Deliver(this, methodName, parameter);
			foreach (Transform child in transformField.children.ToArray()) child.gameObject.BroadcastMessage(methodName, parameter);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObjectField;
		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField.transform; } }
		internal override string GetName() { return gameObjectField != null ? gameObjectField.name : base.GetName(); }
		internal override void SetName(string value) { if (gameObjectField != null) gameObjectField.name = value; }

		public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }
		public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return gameObjectField.GetComponentsInChildren(t); }
		public void SendMessage(string methodName, object value) { gameObjectField.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObjectField.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectField.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { gameObjectField.BroadcastMessage(methodName); }
	}

	public class Behaviour : Component
	{
		bool enabledField = true;
		public virtual bool enabled
		{
			get { return enabledField; }
			set
			{
				if (value == enabledField) return;
				enabledField = value;
				if (gameObjectField != null && gameObjectField.activeInHierarchy && !destroyed) Engine.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled { get { return enabledField && !destroyed && gameObjectField != null && gameObjectField.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopAllCoroutines(this); }
		public static void print(object message) { Debug.Log(message); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type requiredType;
		public RequireComponent(Type requiredComponent) { requiredType = requiredComponent; }
	}
}
