/*
 * Keeps a row of star slots, one per chain in the loaded board's goal, and animates stars between
 * the board and that row. ClearChain fills the next empty slot by flying its filled star from the
 * chain's last node into the slot, and UndoChain empties the most recent slot by flying that star
 * back to the node. nextIndex is the shared counter: ClearChain raises it, UndoChain lowers it and
 * ResetStars sets it back to 0. Both animations run as coroutines after a delay and raise an event
 * with the chain once they finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LibMeow;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The stars
/// </summary>
public class ChainCount : MonoBehaviour {

  #region Inspector

  [Header("Dependencies")]
  [SerializeField]
  private Pool pool;
  [SerializeField]
  private GameObject undoButton;
  [SerializeField]
  private float undoDelay;

  [Header("Events")]
  [SerializeField]
  private UnityEventChain onUndoChain;
  [SerializeField]
  private UnityEventChain onClearChain;

  [Header("Settings")]
  [SerializeField]
  private float clearDelay = 0.15f;
  [SerializeField]
  private float clearDuration = 0.3f;
  [SerializeField]
  private float undoDuration = 0.2f;
  [SerializeField]
  private AnimationCurve starFlyCurve = AnimationCurve.Linear(0, 0, 1, 1);

  #endregion

  /// <summary>
  /// Count of filled slots, which is also the index of the next slot to fill.
  /// </summary>
  private int nextIndex = 0;
  /// <summary>
  /// Stars in the same order as their sibling order, rebuilt by ResetStars.
  /// </summary>
  private List<GameObject> stars = new List<GameObject>();

  #region Unity Lifecycle

  /// <summary>
  /// The row is rebuilt on every enable, so it matches whatever board is loaded at that moment.
  /// </summary>
  private void OnEnable() {
    ResetStars();
  }

  #endregion

  /// <summary>
  /// Creates the stars
  /// </summary>
  public void ResetStars() {

    // Cache board
    BoardPreset board = GameManager.Instance.Board.LoadedPreset;

    // Early out check
    if (board == null) return;

    // Create stars
    stars.Clear();
    pool.RecycleAll();
    // A ChainGoal of 3 makes three stars, and a goal of zero or less leaves the row empty.
    for (int i = 0; i < board.ChainGoal; i++) {

      // Instantiate
      GameObject star = pool.Create();
      // Moving each new star to the end keeps stars[i] at the same position in the hierarchy as in
      // the list.
      star.transform.SetAsLastSibling();
      stars.Add(star);

      // Initial state
      Transform starFilled = star.transform.Find("Filled");
      // Each slot starts empty, with its filled star hidden and centred and its outline shown.
      starFilled.gameObject.SetActive(false);
      starFilled.transform.localPosition = Vector3.zero;
      star.transform.Find("Unfilled").gameObject.SetActive(true);
    }

    // Reset
    nextIndex = 0;

    // Set undo to last sibling
    if (undoButton != null) {
      // The undo button goes after the stars so it stays at the end of the row.
      undoButton.transform.SetAsLastSibling();
    }
  }

  public void UndoChain(List<Node> chain) {

    // Pre-decrement picks the last filled star: with 2 filled, nextIndex becomes 1 and stars[1] is
    // taken.
    GameObject starGO = stars[--nextIndex];
    Transform star = starGO.transform.Find("Filled");
    // Centring the filled star first makes star.position the slot's world position, which the
    // flight back starts from.
    star.localPosition = Vector3.zero;
    StartCoroutine(UndoChain_CR(chain, star, star.position, chain.Last().transform.position));
  }

  private IEnumerator UndoChain_CR(List<Node> chain, Transform target, Vector2 start, Vector2 end) {

    yield return new WaitForSeconds(undoDelay);

    float time = 0;
    target.position = start;
    while (time < undoDuration) {
      // Time is normalised before the curve is read: at time 0.1 with undoDuration 0.2 the curve
      // input is 0.5, so the default linear curve puts the star halfway.
      float t = starFlyCurve.Evaluate(time / undoDuration);
      target.position = Vector2.Lerp(start, end, t);
      // Lerping Vector2s sets world z to 0, so local z is forced back to 0 to keep the star at its
      // parent's depth.
      target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, 0);
      time += Time.deltaTime;
      yield return new WaitForEndOfFrame();
    }
    // The loop stops before t reaches 1, so the star is snapped onto the end point.
    target.position = end;
    target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, 0);
    // The flying star and the node's own star are hidden before listeners hear of the undo.
    target.gameObject.SetActive(false);
    chain.Last().ShowStar = false;
    onUndoChain.Invoke(chain);
  }

  public void ClearChain(List<Node> chain) {
    // Post-increment fills the first empty slot: with 0 filled, stars[0] is taken and nextIndex
    // becomes 1.
    GameObject starGO = stars[nextIndex++];
    Transform star = starGO.transform.Find("Filled");
    star.localPosition = Vector3.zero;
    // Start and end are swapped compared with UndoChain, so this star flies from the node into the
    // slot.
    StartCoroutine(ClearChain_CR(chain, star, chain.Last().transform.position, star.position));
  }

  private IEnumerator ClearChain_CR(List<Node> chain, Transform target, Vector2 start, Vector2 end) {
    yield return new WaitForSeconds(clearDelay);

    // Both the flying star and the node's star appear only after clearDelay.
    target.gameObject.SetActive(true);
    chain.Last().ShowStar = true;

    float time = 0;
    target.position = start;
    while (time < clearDuration) {
      float t = starFlyCurve.Evaluate(time / clearDuration);
      target.position = Vector2.Lerp(start, end, t);
      target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, 0);
      time += Time.deltaTime;
      yield return new WaitForEndOfFrame();
    }
    target.position = end;
    target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, 0);
    // The filled star stays visible in its slot after the event.
    onClearChain.Invoke(chain);
  }
}
