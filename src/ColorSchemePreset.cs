/*
 * Asset holding a palette's Primary and Secondary colours, with ColorType choosing between them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Color Scheme")]
public class ColorSchemePreset : ScriptableObject {
  public Color Primary;

  public Color Secondary;

  public enum ColorType {
    Primary,
    Secondary
  }
}
