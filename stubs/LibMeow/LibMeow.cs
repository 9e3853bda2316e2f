// A replacement for the LibMeow helper library, written from what the game calls: pooling, the
// scene singleton, whole-number ranges and line geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LibMeow {

  /// <summary>
  /// Hands out instances of a prefab, reusing recycled ones before it makes new ones.
  /// </summary>
  public class Pool : MonoBehaviour {
    [SerializeField] private GameObject prefab;

    private readonly List<GameObject> inUse = new List<GameObject>();
    private readonly List<GameObject> free = new List<GameObject>();

    public GameObject Create() {
      GameObject instance = free.LastOrDefault();
      if (instance != null) free.Remove(instance);
      else instance = Instantiate(prefab, transform);
      inUse.Add(instance);
      instance.SetActive(true);
      return instance;
    }

    public T Create<T>() where T : Component => Create().GetComponent<T>();

    public void Recycle(Component component) => Recycle(component.gameObject);

    public void Recycle(GameObject instance) {
      if (!inUse.Remove(instance)) return;
      instance.SetActive(false);
      free.Add(instance);
    }

    public void RecycleAll() {
      foreach (GameObject instance in inUse.ToList()) Recycle(instance);
    }
  }

  /// <summary>
  /// Instance is the live T of the scene.
  /// </summary>
  public class Singleton<T> : MonoBehaviour where T : Singleton<T> {
    private static T instance;

    public static T Instance {
      get {
        if (instance == null || instance.destroyed) instance = FindObjectOfType<T>();
        return instance;
      }
    }
  }

  [Serializable]
  public class IntRange {
    public int Min;
    public int Max;

    public IntRange(int min, int max) {
      Min = min;
      Max = max;
    }

    /// <summary>
    /// A whole number from Min to Max, both included.
    /// </summary>
    public int Random => UnityEngine.Random.Range(Min, Max + 1);
  }

  public static class Util {
    /// <summary>
    /// Where the infinite lines through a1, a2 and b1, b2 cross; false where they are parallel.
    /// </summary>
    public static bool LineIntersectionPoint(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 point) {
      Vector2 a = a2 - a1, b = b2 - b1;
      float cross = a.x * b.y - a.y * b.x;
      if (Math.Abs(cross) < 1e-6f) {
        point = Vector2.zero;
        return false;
      }
      Vector2 d = b1 - a1;
      point = a1 + a * ((d.x * b.y - d.y * b.x) / cross);
      return true;
    }

    /// <summary>
    /// True where point lies on the segment from a to b: in the same direction from a, within the
    /// tolerance of a dot product of unit vectors, and no farther from a than b.
    /// </summary>
    public static bool IsPointOnLine(Vector2 a, Vector2 b, Vector2 point, float tolerance) {
      Vector2 toPoint = point - a;
      return Vector2.Dot((b - a).normalized, toPoint.normalized) >= tolerance && toPoint.magnitude <= (b - a).magnitude;
    }

    /// <summary>
    /// True where the segments a1 to a2 and b1 to b2 cross.
    /// </summary>
    public static bool DoLinesIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2) {
      float Side(Vector2 p, Vector2 q, Vector2 r) => (q.x - p.x) * (r.y - p.y) - (q.y - p.y) * (r.x - p.x);
      return Side(a1, a2, b1) * Side(a1, a2, b2) < 0 && Side(b1, b2, a1) * Side(b1, b2, a2) < 0;
    }

    public static void DebugDrawCircle(Vector2 center, float radius, Color color, float duration, float step) {
      for (float a = 0; a < Mathf.PI * 2f; a += step) {
        Debug.DrawLine(center + Point(a, radius), center + Point(a + step, radius), color, duration);
      }
    }

    public static void DebugDrawCross(Vector2 center, float size, Color color, float duration) {
      Debug.DrawLine(center - new Vector2(size, size), center + new Vector2(size, size), color, duration);
      Debug.DrawLine(center - new Vector2(size, -size), center + new Vector2(size, -size), color, duration);
    }

    private static Vector2 Point(float angle, float radius) => new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
  }
}
