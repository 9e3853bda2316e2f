/*
 * Lets the player step to or type a puzzle number within the current pack, limited by
 * GameManager's highest unlocked index. Refresh sets the button states and shows the 1-based
 * number. LoadLevel parses the typed text and raises onLoadLevel with a 0-based index only when it
 * is a number, unlocked and different from the current board; otherwise it restores the current
 * number.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PuzzleSelector : MonoBehaviour {
	[Header("Dependencies")]
	[SerializeField] private Button nextButton;
	[SerializeField] private Button prevButton;
	[SerializeField] private InputField puzzleNumber;

	[Header("Events")]
	[SerializeField] private UnityEventInt onLoadLevel;

	private void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		int boardIndex = GameManager.Instance.CurrentBoardIndex;
		int lastPuzzleIndex = GameManager.Instance.GetLastPuzzleIndex();
		BoardPresetPack pack = GameManager.Instance.CurrentPack;

		prevButton.interactable = boardIndex > 0;
		// Next needs both a following board in the pack and the current board being below the
		// unlocked limit.
		nextButton.interactable = boardIndex < pack.Count - 1 && boardIndex < lastPuzzleIndex; 
		puzzleNumber.text = string.Format("#{0}", boardIndex + 1);
	}

	public void LoadLevel()
	{
		int boardIndex = GameManager.Instance.CurrentBoardIndex;
		int index = 0;

		// Bad input.
		if (!int.TryParse( puzzleNumber.text.TrimStart( '#' ), out index ))
		{
			puzzleNumber.text = string.Format("#{0}", boardIndex + 1);
			return;
		}

		// Clamp to level range.
		index = Mathf.Clamp( index, 1, GameManager.Instance.CurrentPack.Count ) - 1;

		// Already on same board.
		if (index == GameManager.Instance.CurrentBoardIndex)
		{
			puzzleNumber.text = string.Format("#{0}", boardIndex + 1);
			return;
		}

		// Has not unlocked next level.
		if (index > GameManager.Instance.GetLastPuzzleIndex())
		{
			puzzleNumber.text = string.Format("#{0}", boardIndex + 1);
			return;
		}

		onLoadLevel.Invoke( index );
	}
}
