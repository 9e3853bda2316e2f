/*
 * Fakes height for a sprite using steps from 0 to MAX_STEPS. Higher steps lift the sprite up to
 * MAX_HEIGHT and fade and scale its shadow in proportion. UpdateShadow runs every frame and on
 * every inspector edit.
 */
using UnityEngine;

public class MaterialShadow : MonoBehaviour {

  private const float MAX_HEIGHT = 0.25f;
  private const int MAX_STEPS = 3;

  #region Inspector

  [SerializeField]
  private SpriteRenderer sprite;
  [SerializeField]
  private SpriteRenderer shadow;
  [SerializeField, Range(0, MAX_STEPS)]
  private int height;
  [SerializeField]
  private float scaleFactor = 1f;
  [SerializeField]
  private float fadeFactor = 1f;
  [SerializeField]
  private float startScale = 1f;

  #endregion

  public int Height {
    get { return height; }
    set {
      // Clamps the value to 0 through MAX_STEPS, so 5 becomes 3 and -1 becomes 0.
      height = Mathf.Max(0, Mathf.Min(MAX_STEPS, Mathf.FloorToInt(value)));
    }
  }

  #region Unity Lifecycle

  private void OnValidate() {
    UpdateShadow();
  }

  private void Update() {
    UpdateShadow();
  }

  #endregion

  private void UpdateShadow() {
    // Height 2 gives p ≈ 0.667, which raises the sprite by about 0.167, sets shadow alpha to 1 −
    // 0.667·fadeFactor and sets scale to startScale + 0.667·scaleFactor.
    float p = height / (float)MAX_STEPS;
    sprite.transform.localPosition = new Vector3(0f, MAX_HEIGHT * p, 0f);

    Color c = shadow.color;
    c.a = 1f - (p * fadeFactor);
    shadow.color = c;

    float scale = startScale + (p * scaleFactor);
    shadow.transform.localScale = new Vector3(scale, scale, scale);
  }
}
