using UnityEngine;

/// <summary>
/// Utility for moving objects to the mouse position,
/// </summary>
public class MoveToMouse : MonoBehaviour {

  #region Inspector

  [Header("Settings")]
  [SerializeField]
  private bool x = true;
  [SerializeField]
  private bool y = true;
  [SerializeField]
  private bool z = true;

  [SerializeField]
  private bool ignoreFirst = true;

  #endregion

  #region Unity Lifecycle

  private void OnEnable() {
    // Ignore first call (caused by OnEnable)
    if (ignoreFirst) {
      ignoreFirst = false;
      return;
    }

    Vector3 newPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    Vector3 oldPos = transform.position;

    if (x) {
      oldPos.x = newPos.x;
    }
    if (y) {
      oldPos.y = newPos.y;
    }
    // ScreenToWorldPoint keeps the camera's z when the mouse position has z 0, so moving z places
    // the object at the camera plane.
    if (z) {
      oldPos.z = newPos.z;
    }

    transform.position = oldPos;
  }

  #endregion

}
