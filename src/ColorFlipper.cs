/*
 * Changes the background colour with an animated flip. The outgoing colour goes on oldBackground
 * and the incoming one on background, then the animator's "Flip" trigger plays at the pointer
 * position. Colours come from the ColorScheme on the GameManager. The flip made from OnEnable
 * skips the move to the pointer, because the first flag is consumed then.
 */
using LibMeow;
using UnityEngine;

public class ColorFlipper : MonoBehaviour {

  #region Inspector

  [SerializeField]
  private SpriteRenderer oldBackground;
  [SerializeField]
  private SpriteRenderer background;
  [SerializeField]
  private Animator animator;

  #endregion

  /// <summary>
  /// Cleared by the first MoveToMouse call.
  /// </summary>
  private bool first = true;

  #region Unity Lifecycle

  private void OnEnable() {
    ColorScheme scheme = GameManager.Instance.GetComponent<ColorScheme>();
    FlipColors(scheme.GetColor(ColorSchemePreset.ColorType.Primary), scheme.GetColor(ColorSchemePreset.ColorType.Secondary));
  }

  #endregion

  public void FlipNew() {
    ColorScheme scheme = GameManager.Instance.GetComponent<ColorScheme>();
    // The one-argument overload takes the colour currently shown as the old one, so the flip goes
    // from whatever is on screen to the primary colour.
    FlipColors(scheme.GetColor(ColorSchemePreset.ColorType.Primary));
  }

  public void FlipSecondary() {
    ColorScheme scheme = GameManager.Instance.GetComponent<ColorScheme>();
    FlipColors(scheme.GetColor(ColorSchemePreset.ColorType.Secondary), scheme.GetColor(ColorSchemePreset.ColorType.Primary));
  }

  public void FlipPrimary() {
    ColorScheme scheme = GameManager.Instance.GetComponent<ColorScheme>();
    FlipColors(scheme.GetColor(ColorSchemePreset.ColorType.Primary), scheme.GetColor(ColorSchemePreset.ColorType.Secondary));
  }

  public void FlipColors(Color newColor) {
    oldBackground.color = background.color;
    background.color = newColor;
    animator.SetTrigger("Flip");
    MoveToMouse();
  }

  public void FlipColors(Color newColor, Color oldColor) {
    oldBackground.color = oldColor;
    background.color = newColor;
    animator.SetTrigger("Flip");
    MoveToMouse();
  }

  public void MoveToCenter() {
    Vector3 position = Vector3.zero;
    // The z value is kept so the animator's depth does not change.
    position.z = animator.transform.position.z;
    animator.transform.position = position;
  }

  public void MoveToMouse() {
    // Ignore first call (caused by OnEnable)
    if (first) {
      first = false;
      return;
    }

    // Move
    Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    // ScreenToWorldPoint returns a point at the camera's depth, so the animator's own z is put
    // back.
    position.z = animator.transform.position.z;
    animator.transform.position = position;
  }
}
