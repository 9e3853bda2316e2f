/*
 * Each click of the attached Button flips global audio between full and zero volume and swaps the
 * muted and unmuted icons to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour {

  #region Inspector

  [Header("Dependencies")]
  [SerializeField]
  private GameObject muted;
  [SerializeField]
  private GameObject unmuted;

  #endregion

  private bool isMuted = false;

  #region Unity Lifecycle

  private void Start() {
    GetComponent<Button>().onClick.AddListener(HandleClick);
    // The icons start in the unmuted state to match isMuted being false.
    muted.SetActive(false);
    unmuted.SetActive(true);
  }

  #endregion

  private void HandleClick() {
    isMuted = !isMuted;

    muted.gameObject.SetActive(isMuted);
    unmuted.gameObject.SetActive(!isMuted);

    AudioListener.volume = isMuted ? 0 : 1;
  }
}
