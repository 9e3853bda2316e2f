/*
 * Paints whichever sprite, text mesh, line or UI graphic is assigned with one colour, chosen by
 * type from the GameManager's ColorScheme. Refresh runs on enable, on SetColor and whenever the
 * ColorScheme notifies.
 */
using LibMeow;
using UnityEngine;
using UnityEngine.UI;

public class ColorSchemeGraphic : MonoBehaviour {

  #region Inspector

  [SerializeField]
  private SpriteRenderer spriteTarget;
  [SerializeField]
  private TextMesh textTarget;
  [SerializeField]
  private LineRenderer lineTarget;
  [SerializeField]
  private Graphic graphicTarget;
  [SerializeField]
  private ColorSchemePreset.ColorType type;

  #endregion

  #region Unity Lifecycle

  /// <summary>
  /// Runs when the component is added or reset in the editor and fills the targets from the same
  /// GameObject. Any target that is missing stays null and is skipped by Refresh.
  /// </summary>
  private void Reset() {
    spriteTarget = GetComponent<SpriteRenderer>();
    textTarget = GetComponent<TextMesh>();
    lineTarget = GetComponent<LineRenderer>();
    graphicTarget = GetComponent<Graphic>();
  }

  private void OnEnable() {
    Refresh();
  }

  #endregion

  public void SetColor(ColorSchemePreset.ColorType type) {
    this.type = type;
    Refresh();
  }

  public void Refresh() {
    Color newColor = GameManager.Instance.GetComponent<ColorScheme>().GetColor(type);
    if (spriteTarget != null) spriteTarget.color = newColor;
    if (textTarget != null) textTarget.color = newColor;
    // Both ends get the same colour, so the line is drawn in a single colour.
    if (lineTarget != null) lineTarget.startColor = lineTarget.endColor = newColor;
    if (graphicTarget != null) graphicTarget.color = newColor;
  }
}
