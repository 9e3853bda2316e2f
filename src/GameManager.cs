/*
 * Singleton holding the board packs and the board, and tracking the current pack and board index.
 * Every load passes through LoadBoard(int, bool), which loads the indexed preset of the current
 * pack or falls back to the first preset of the first pack, then raises OnPuzzleLoaded with the
 * resulting index. On Start it keeps the screen awake, targets 60 frames per second and loads the
 * board index stored in PlayerPrefs.
 */
using LibMeow;
using UnityEngine;
using UnityEngine.Events;

public class GameManager : Singleton<GameManager> {
  #region Inspector

  [Header("Settings")]
  [SerializeField]
  private BoardPresetPack[] packs = new BoardPresetPack[0];

  [Header("Dependencies")]
  [SerializeField]
  private Board board;

  [Header("Events")]
  [SerializeField]
  private UnityEventInt OnPuzzleLoaded;

  #endregion

  /// <summary>
  /// CurrentPack and all index wrapping read this pack index.
  /// </summary>
  private int currentPackIndex;
  private int currentBoardIndex;

  #region Public Members

  public BoardPresetPack[] Packs {
    get { return packs; }
  }

  public Board Board {
    get { return board; }
  }

  public BoardPresetPack CurrentPack {
    get { return Packs[currentPackIndex]; }
  }

  public int CurrentBoardIndex {
    get { return currentBoardIndex; }
  }

  #endregion

  #region Unity Lifecycle

  private void Start() {
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    Application.targetFrameRate = 60;
    // Board 0 loads when no index has been stored yet.
    LoadBoard(GetLastPuzzleIndex());
  }

  #endregion

  #region Public Methods

  public void LoadPreviousBoard() {
    currentBoardIndex--;
    if (currentBoardIndex < 0) {
      // Wraps backwards: in a 5-board pack, going back from board 0 gives board 4.
      currentBoardIndex = packs[currentPackIndex].Count - 1;
    }
    LoadBoard(currentBoardIndex);
  }

  public void LoadNextBoard() {
    currentBoardIndex++;
    if (currentBoardIndex >= packs[currentPackIndex].Count) {
      // Wraps forwards from the last board to board 0.
      currentBoardIndex = 0;
    }
    LoadBoard(currentBoardIndex);
  }

  public void RestartBoard() {
    LoadBoard(currentBoardIndex);
    OnPuzzleLoaded.Invoke(currentBoardIndex);
  }

  public void LoadBoard(int i) {
    LoadBoard(i, false);
  }

  public void LoadBoard(int i, bool immediate = false) {
    // A preset loads only when i is below the pack's count and that slot is filled. For example, i
    // = 5 in a 5-board pack takes the fallback.
    if (packs[currentPackIndex].Count > i && packs[currentPackIndex][i] != null) {
      board.Load(packs[currentPackIndex][i], immediate);
      currentBoardIndex = i;
      OnPuzzleLoaded.Invoke(currentBoardIndex);
    } else {
      // On fallback, currentBoardIndex becomes 0, the board shown.
      board.Load(packs[0][0], immediate);
      currentBoardIndex = 0;
      OnPuzzleLoaded.Invoke(currentBoardIndex);
    }
  }

  #endregion

  // Last level persist
  public void SetLastPuzzleIndex(int index) {
    // Same key that GetLastPuzzleIndex reads.
    PlayerPrefs.SetInt("LastPuzzleIndex", index);
  }

  public int GetLastPuzzleIndex() {
    return PlayerPrefs.GetInt("LastPuzzleIndex", 0);
  }
}
