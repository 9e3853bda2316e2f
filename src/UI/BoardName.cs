/*
 * Shows the loaded preset's name, or "[UNSAVED]" when no preset is loaded, on enable and on each
 * Refresh call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class BoardName : MonoBehaviour
	{
		[Header("Dependencies")]
		[SerializeField] private Text text;
		[SerializeField] private Board board;

		private void OnEnable()
		{
			Refresh();
		}

		public void Refresh()
		{
			if (board.LoadedPreset != null)
				text.text = board.LoadedPreset.name;
			else
				text.text = "[UNSAVED]";
		}
	}
}
