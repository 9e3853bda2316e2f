/*
 * After each frame's updates, copies line1's points into line2 shifted by offset, so line2 follows
 * line1 as a displaced copy.
 */
using UnityEngine;

public class DuplicateLine : MonoBehaviour {

  public LineRenderer line1;
  public LineRenderer line2;
  public Vector3 offset = Vector3.zero;

  void LateUpdate() {
    line2.positionCount = line1.positionCount;
    for (int i = 0; i < line1.positionCount; i++) {
      line2.SetPosition(i, line1.GetPosition(i) + offset);
    }
  }
}
