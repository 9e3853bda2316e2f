/*
 * Shows the undo button at full alpha and makes it clickable only when the board's
 * PlayBoardController has at least one cleared chain; otherwise it dims to 0.25 and disables it.
 * Needs a CanvasGroup and a Button on the same object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UndoButton : MonoBehaviour {
	public void Refresh()
	{
		int clearedChainCount = GameManager.Instance.Board
			.GetComponent<PlayBoardController>()
			.ClearedChains.Count();

		if (clearedChainCount > 0) {
			this.GetComponent<CanvasGroup>().alpha = 1f;
			this.GetComponent<Button>().interactable = true;
		} else {
			this.GetComponent<CanvasGroup>().alpha = 0.25f;
			this.GetComponent<Button>().interactable = false;
		}
	}
}
