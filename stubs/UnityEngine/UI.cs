// A plain stand-in for the Unity engine's UI and event types: graphics keep their colour and text,
// selectables their state, and events call their listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events {

  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  [Serializable]
  public class UnityEvent {
    private readonly List<UnityAction> listeners = new List<UnityAction>();
    public void AddListener(UnityAction call) => listeners.Add(call);
    public void RemoveListener(UnityAction call) => listeners.Remove(call);
    /// <summary>
    /// Calls only listeners added through AddListener, in the order added; Unity's UnityEvent also
    /// calls listeners set in the Inspector, which this stub lacks.
    /// </summary>
    public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
  }

  [Serializable]
  public class UnityEvent<T0> {
    private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
    public void AddListener(UnityAction<T0> call) => listeners.Add(call);
    public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
  }
}

namespace UnityEngine.UI {

  public class Graphic : MonoBehaviour {
    public Color color = Color.white;
  }

  public class Text : Graphic {
    public string text = string.Empty;
  }

  public class RawImage : Graphic {
    public Texture texture;
  }

  public class Selectable : MonoBehaviour {
    public bool interactable = true;
  }

  public class Button : Selectable {
    public UnityEvent onClick = new UnityEvent();
  }

  public class InputField : Selectable {
    public string text = string.Empty;
    public UnityEvent<string> onEndEdit = new UnityEvent<string>();
  }
}
