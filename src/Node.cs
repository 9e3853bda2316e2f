/*
 * Board node holding an id, a value, a chain id, a cleared flag and a colour type, and mirroring
 * them onto its visuals. Select, Deselect, Clear and DestroyNode each fire an animator trigger and
 * update IsSelected. Node colour goes through the ColorSchemeGraphic on the filled sprite, so
 * changes to the colour scheme reach the node through that graphic's Refresh.
 */
using LibMeow;
using UnityEngine;
using UnityEngine.Events;

public class Node : MonoBehaviour {

  #region Inspector

  [Header("Dependencies")]
  [SerializeField]
  private Animator animator;
  [SerializeField]
  private TextMesh[] valueText;
  [SerializeField]
  private SpriteRenderer nodeFilledSprite;
  [SerializeField]
  private GameObject star;
  [SerializeField]
  private TextMesh chainIdText;

  #endregion

  private int chainId;
  private int value;
  private bool isCleared = false;
  private ColorSchemePreset.ColorType colorType;

  #region Public Members

  public bool ShowStar {
    // Star visibility is the star object's own active state, with no separate field behind it.
    get { return star.gameObject.activeSelf; }
    set { star.gameObject.SetActive(value); }
  }

  public bool ShowChainId {
    get { return chainIdText.gameObject.activeSelf; }
    set { chainIdText.gameObject.SetActive(value); }
  }

  public bool IsSelected { get; set; }

  public bool IsCleared {
    get { return isCleared; }
    set { isCleared = value; }
  }

  public int Value {
    get { return value; }
    set {
      this.value = value;
      // Every value label shows the same number.
      foreach (TextMesh txt in valueText) {
        txt.text = value.ToString();
      }
    }
  }

  public ColorSchemePreset.ColorType ColorType {
    get { return colorType; }
    set {
      colorType = value;
      UpdateColor();
    }
  }

  public int Id { get; set; }

  public int ChainId {
    get { return chainId; }
    set {
      chainId = value;
      // The label text is updated on every set, whether or not it is currently shown.
      chainIdText.text = value.ToString();
    }
  }

  #endregion

  public void DestroyNode() {
    animator.SetTrigger("Destroy");
    IsSelected = false;
  }

  public void Select() {
    animator.SetTrigger("Select");
    IsSelected = true;
  }

  public void Deselect() {
    animator.SetTrigger("Deselect");
    IsSelected = false;
  }

  public void Clear(bool lastNode) {
    animator.SetTrigger("Clear");
    IsSelected = false;
  }

  public Color NodeColor {
    get { return nodeFilledSprite.color; }
    set { nodeFilledSprite.color = value; }
  }

  public void UpdateColor() {
    // Needs a ColorSchemeGraphic on the filled sprite, and SetColor repaints it at once.
    nodeFilledSprite.GetComponent<ColorSchemeGraphic>().SetColor(colorType);
  }
}
