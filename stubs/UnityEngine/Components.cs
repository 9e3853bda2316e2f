// A plain stand-in for the Unity engine's built-in components and services. Nothing is drawn and no
// sound plays: renderers only keep what they are given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {

  public class Transform : Component {
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Vector3 position {
      get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
      set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
    }

    public Transform parent {
      get { return parentTransform; }
      set { SetParent(value); }
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

    public void SetParent(Transform newParent) => SetParent(newParent, true);

    public void SetParent(Transform newParent, bool worldPositionStays) {
      Vector3 world = position;
      bool was = gameObject.activeInHierarchy;
      parentTransform?.children.Remove(this);
      parentTransform = newParent;
      newParent?.children.Add(this);
      if (worldPositionStays) position = world;
      if (was != gameObject.activeInHierarchy) Engine.Propagate(this, !was);
    }

    public void SetAsLastSibling() {
      if (parentTransform == null) return;
      parentTransform.children.Remove(this);
      parentTransform.children.Add(this);
    }
  }

  public class RectTransform : Transform {
    public Vector2 sizeDelta;
  }

  public class Camera : Behaviour {
    internal static readonly List<Camera> all = new List<Camera>();

    public float orthographicSize = 5f;
    public RenderTexture targetTexture;

    public Camera() { all.Add(this); }

    public static Camera main => all.FirstOrDefault(c => !c.destroyed && c.gameObject.activeInHierarchy);

    public Vector3 ScreenToWorldPoint(Vector3 screen) {
      float unit = orthographicSize / (Screen.height * 0.5f);
      Vector3 p = transform.position;
      return new Vector3(p.x + (screen.x - Screen.width * 0.5f) * unit, p.y + (screen.y - Screen.height * 0.5f) * unit, p.z + screen.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 world) {
      float unit = orthographicSize / (Screen.height * 0.5f);
      Vector3 p = transform.position;
      return new Vector3((world.x - p.x) / unit + Screen.width * 0.5f, (world.y - p.y) / unit + Screen.height * 0.5f, world.z - p.z);
    }

    /// <summary>
    /// Nothing is drawn: the target texture stays blank.
    /// </summary>
    public void Render() { }
  }

  public class Renderer : Component { }

  public class SpriteRenderer : Renderer {
    public Color color = Color.white;
  }

  public class LineRenderer : Renderer {
    private Vector3[] positions = new Vector3[2];
    public Color startColor = Color.white;
    public Color endColor = Color.white;

    public int positionCount {
      get { return positions.Length; }
      set { Array.Resize(ref positions, value); }
    }

    public void SetPosition(int index, Vector3 position) => positions[index] = position;
    public Vector3 GetPosition(int index) => positions[index];
  }

  public class TextMesh : Component {
    public string text = string.Empty;
    public Color color = Color.white;
  }

  public class Animator : Behaviour {
    public void SetTrigger(string name) { }
    public void StopPlayback() { }
    public void Rebind() { }
  }

  public class CanvasGroup : Component {
    public float alpha = 1f;
  }

  public class AudioListener : Behaviour {
    public static float volume = 1f;
  }

  public class Texture : Object {
    public int width { get; set; }
    public int height { get; set; }
  }

  public class RenderTexture : Texture {
    public RenderTexture(int width, int height, int depth) {
      this.width = width;
      this.height = height;
    }
  }

  public static class Screen {
    public static int width = 1080;
    public static int height = 1920;
    public static int sleepTimeout;
  }

  public static class SleepTimeout {
    public const int NeverSleep = -1;
  }

  public static class Time {
    public const float deltaTime = 1f / 60f;
    public static float time { get; internal set; }
  }

  /// <summary>
  /// The pointer's state is set by the host between frames; Down and Up hold for the frame in which
  /// it changed.
  /// </summary>
  public static class Input {
    public static Vector3 mousePosition;
    private static readonly bool[] held = new bool[2], was = new bool[2], now = new bool[2];

    public static void SetMouseButton(int button, bool pressed) => held[button] = pressed;

    public static bool GetMouseButton(int button) => now[button];
    public static bool GetMouseButtonDown(int button) => now[button] && !was[button];
    public static bool GetMouseButtonUp(int button) => !now[button] && was[button];

    internal static void BeginFrame() => held.CopyTo(now, 0);
    internal static void EndFrame() => now.CopyTo(was, 0);

    internal static void Reset() {
      mousePosition = Vector3.zero;
      Array.Clear(held);
      Array.Clear(was);
      Array.Clear(now);
    }
  }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    public static int targetFrameRate;

    internal static void Log(string message, string stackTrace, LogType type) {
      Console.WriteLine(type == LogType.Log ? message : type + ": " + message + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
      logMessageReceived?.Invoke(message, stackTrace, type);
    }

    internal static void Reset() => logMessageReceived = null;
  }

  public static class Debug {
    public static void Log(object message) => Application.Log(message?.ToString(), string.Empty, LogType.Log);
    public static void LogWarning(object message) => Application.Log(message?.ToString(), string.Empty, LogType.Warning);
    public static void LogError(object message) => Application.Log(message?.ToString(), string.Empty, LogType.Error);
    public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    public static void LogException(Exception e) => Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
  }

  /// <summary>
  /// Kept in the file at path, where the host sets one, else in memory.
  /// </summary>
  public static class PlayerPrefs {
    private static readonly Dictionary<string, int> values = new Dictionary<string, int>();
    private static string file;

    public static string path {
      get { return file; }
      set {
        file = value;
        values.Clear();
        if (file == null || !File.Exists(file)) return;
        foreach (string[] pair in File.ReadAllLines(file).Select(l => l.Split('=')).Where(p => p.Length == 2)) values[pair[0]] = int.Parse(pair[1]);
      }
    }

    public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out int v) ? v : defaultValue;

    public static void SetInt(string key, int value) {
      values[key] = value;
      if (file != null) File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
    }
  }

  public static class JsonUtility {
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
  }
}
