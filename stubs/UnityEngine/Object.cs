// A plain stand-in for the Unity engine, which is not rebuilt here: objects, components, the life
// cycle, coroutines and the frame loop, as far as the game's scripts and the example need them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

  /// <summary>
  /// Unlike Unity's Object, this class overloads neither == nor the bool conversion. A destroyed
  /// object, marked only by the destroyed flag, still compares unequal to null.
  /// </summary>
  public class Object {
    private string objectName = string.Empty;
    internal bool destroyed;

    public string name {
      get { return this is Component c ? c.gameObject.name : objectName; }
      set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
    }

    public override string ToString() => name;

    public static T Instantiate<T>(T original, Transform parent) where T : Object {
      GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
      var map = new Dictionary<object, object>();
      GameObject clone = Engine.CloneTree(source, map);
      foreach (var pair in map) {
        if (pair.Key is Component from && !(from is Transform)) Engine.CopyFields(from, (Component)pair.Value, map);
      }
      clone.transform.SetParent(parent, false);
      clone.SetActive(source.activeSelf);
      return (T)map[original];
    }

    public static T[] FindObjectsOfType<T>() where T : Object =>
      Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
  }

  public class ScriptableObject : Object {
    /// <summary>
    /// Only the constructor runs: Unity's CreateInstance also calls Awake and OnEnable on the new
    /// instance.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
  }

  public class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    private bool active = true;

    public Transform transform { get; }
    public GameObject gameObject => this;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform?.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name, params Type[] types) {
      this.name = name;
      Engine.objects.Add(this);
      transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
      foreach (Type type in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type) {
      var component = (Component)Activator.CreateInstance(type, true);
      component.gameObject = this;
      Engine.FillDefaults(component);
      components.Add(component);
      if (activeInHierarchy && component is MonoBehaviour b) Engine.Activate(b);
      return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value) {
      if (active == value) return;
      bool was = activeInHierarchy;
      active = value;
      if (was != activeInHierarchy) Engine.Propagate(transform, !was);
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
  }

  public class Behaviour : Component {
    private bool isEnabled = true;

    public bool enabled {
      get { return isEnabled; }
      set {
        if (isEnabled == value) return;
        isEnabled = value;
        if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy) Engine.Call(b, value ? "OnEnable" : "OnDisable");
      }
    }
  }

  public class MonoBehaviour : Behaviour {
    [NonSerialized] internal bool awoken;
    [NonSerialized] internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine) {
      if (!gameObject.activeInHierarchy) {
        Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
        return null;
      }
      var coroutine = new Coroutine { owner = this, routine = routine };
      Engine.coroutines.Add(coroutine);
      Engine.Step(coroutine);
      return coroutine;
    }

    public void StopCoroutine(Coroutine coroutine) {
      if (coroutine != null) Engine.coroutines.Remove(coroutine);
    }
  }

  public sealed class Coroutine {
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal object waiting;
    internal float resumeAt;
  }

  public class YieldInstruction { }
  public sealed class WaitForEndOfFrame : YieldInstruction { }
  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
  [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } }

  /// <summary>
  /// The host's side of the engine: frames, the life cycle, and tearing the scene down.
  /// </summary>
  public static class Engine {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

    public static IEnumerable<GameObject> Objects => objects;

    /// <summary>
    /// Calls only Start, Update and LateUpdate and resumes coroutines. Unlike Unity's player loop,
    /// there is no FixedUpdate, OnGUI or rendering step.
    /// </summary>
    public static void Frame() {
      Time.time += Time.deltaTime;
      Input.BeginFrame();
      foreach (MonoBehaviour b in Live().Where(b => !b.started).ToList()) {
        b.started = true;
        Call(b, "Start");
      }
      foreach (MonoBehaviour b in Live().Where(b => b.started).ToList()) if (IsLive(b)) Call(b, "Update");
      // Only a routine waiting on null, a WaitForSeconds or a WaitForEndOfFrame is ever resumed. A
      // routine that yields anything else, such as a nested Coroutine, waits for good here, where
      // Unity would resume it.
      Resume(c => c.waiting == null || (c.waiting is WaitForSeconds && Time.time >= c.resumeAt - 0.0001f));
      foreach (MonoBehaviour b in Live().Where(b => b.started).ToList()) if (IsLive(b)) Call(b, "LateUpdate");
      Resume(c => c.waiting is WaitForEndOfFrame);
      Input.EndFrame();
    }

    public static void Run(float seconds) {
      for (int i = Mathf.RoundToInt(seconds / Time.deltaTime); i > 0; i--) Frame();
    }

    /// <summary>
    /// Scripts are only flagged as destroyed: no OnDisable or OnDestroy runs, unlike Unity when it
    /// unloads a scene.
    /// </summary>
    public static void Teardown() {
      foreach (GameObject o in objects) {
        o.destroyed = true;
        foreach (Component c in o.components) c.destroyed = true;
      }
      objects.Clear();
      coroutines.Clear();
      Camera.all.Clear();
      Time.time = 0f;
      Input.Reset();
      PlayerPrefs.path = null;
      AudioListener.volume = 1f;
      Application.Reset();
    }

    private static IEnumerable<MonoBehaviour> Live() =>
      objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled);

    private static bool IsLive(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

    private static void Resume(Func<Coroutine, bool> due) {
      foreach (Coroutine c in coroutines.Where(due).ToList()) if (coroutines.Contains(c)) Step(c);
    }

    internal static void Step(Coroutine c) {
      try {
        if (!c.routine.MoveNext()) {
          coroutines.Remove(c);
          return;
        }
      } catch (Exception e) {
        coroutines.Remove(c);
        Debug.LogException(e);
        return;
      }
      c.waiting = c.routine.Current;
      if (c.waiting is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
    }

    internal static void Call(MonoBehaviour b, string method) {
      for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
        MethodInfo m = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        if (m == null) continue;
        try {
          m.Invoke(b, null);
        } catch (TargetInvocationException e) {
          Debug.LogException(e.InnerException);
        }
        return;
      }
    }

    internal static void Activate(MonoBehaviour b) {
      if (!b.awoken) {
        b.awoken = true;
        Call(b, "Awake");
      }
      if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
    }

    internal static void Propagate(Transform t, bool on) {
      foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToList()) {
        if (t.gameObject.activeInHierarchy != on) return;
        if (on) Activate(b);
        else {
          if (b.enabled && b.awoken) Call(b, "OnDisable");
          coroutines.RemoveAll(c => c.owner == b);
        }
      }
      foreach (Transform child in t.children.ToList()) if (child.gameObject.activeSelf) Propagate(child, on);
    }

    internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map) {
      var clone = new GameObject(source.name, source.transform.GetType());
      clone.SetActive(false);
      map[source] = clone;
      map[source.transform] = clone.transform;
      clone.transform.localPosition = source.transform.localPosition;
      clone.transform.rotation = source.transform.rotation;
      clone.transform.localScale = source.transform.localScale;
      if (source.transform is RectTransform rect) ((RectTransform)clone.transform).sizeDelta = rect.sizeDelta;
      foreach (Component c in source.components.Where(c => !(c is Transform))) {
        var copy = (Component)Activator.CreateInstance(c.GetType(), true);
        copy.gameObject = clone;
        clone.components.Add(copy);
        map[c] = copy;
      }
      foreach (Transform child in source.transform.children) {
        GameObject childClone = CloneTree(child.gameObject, map);
        childClone.transform.SetParent(clone.transform, false);
        childClone.SetActive(child.gameObject.activeSelf);
      }
      return clone;
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type) {
      for (Type t = type; t != typeof(Component); t = t.BaseType) {
        bool engineType = t.Assembly == typeof(Engine).Assembly;
        foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
          if (f.IsNotSerialized) continue;
          if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
        }
      }
    }

    internal static void CopyFields(Component from, Component to, Dictionary<object, object> map) {
      foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
    }

    private static object CopyValue(object value, Dictionary<object, object> map) {
      if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
      if (value is Array array) {
        Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
        for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
        return copy;
      }
      if (value is IList list && value.GetType().IsGenericType) {
        var copy = (IList)Activator.CreateInstance(value.GetType());
        foreach (object item in list) copy.Add(CopyValue(item, map));
        return copy;
      }
      // Values that are neither engine objects, arrays nor generic lists, such as instances of
      // serializable classes, stay shared with the original. Unity's Instantiate gives the clone
      // its own copy.
      return value;
    }

    /// <summary>
    /// As the engine's serializer does: serialized arrays, lists, strings and serializable classes
    /// are never null.
    /// </summary>
    internal static void FillDefaults(Component component) {
      foreach (FieldInfo f in SerializedFields(component.GetType())) {
        Type t = f.FieldType;
        if (f.GetValue(component) != null || t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
        if (t.IsArray) f.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
        else if (t == typeof(string)) f.SetValue(component, string.Empty);
        else if (t.IsSerializable && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(component, Activator.CreateInstance(t));
      }
    }
  }
}
