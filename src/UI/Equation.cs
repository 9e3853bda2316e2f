/*
 * Renders the selection as a running sum: one node shows "2+", two show "2+3=". With three or
 * more, every node but the last is summed and compared with the last; a mismatch turns on
 * wrongVisual and puts two spaces before the last value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI
{
	public class Equation : MonoBehaviour
	{
		[Header("Dependencies")]
		[SerializeField] private PlayBoardController playController;
		[SerializeField] private GameObject wrongVisual;
		[SerializeField] private Text equationText;

		private void OnEnable()
		{
			Refresh();
		}

		public void Refresh()
		{
			wrongVisual.SetActive( false );

			IEnumerable<Node> selectedNodes = playController.SelectedNodes;
			if (selectedNodes.Count() == 0)
				equationText.text = string.Empty;
			else if (selectedNodes.Count() == 1)
				equationText.text = string.Format(  "{0}+", selectedNodes.First().Value );
			else if (selectedNodes.Count() == 2)
				equationText.text = string.Format(  "{0}+{1}=", selectedNodes.First().Value, selectedNodes.Last().Value );
			else
			{
				int sum = selectedNodes.First().Value;

				StringBuilder sb = new StringBuilder();
				sb.Append( selectedNodes.First().Value );

				// Skip(1).Take(Count-2) yields only the middle nodes. Example: 2,3,4 gives sum 5,
				// which is not 4, so the text is "2+3=  4" with the wrong visual shown.
				foreach (Node node in selectedNodes.Skip( 1 ).Take( selectedNodes.Count() - 2 ))
				{
					sb.AppendFormat(  "+{0}", node.Value );
					sum += node.Value;
				}
			
				bool isCorrect = sum == selectedNodes.Last().Value;
				if (isCorrect) {
					sb.Append("=");
					wrongVisual.SetActive( false );
				} else {
					sb.Append("=  ");
					wrongVisual.SetActive( true );
				}

				sb.AppendFormat(  "{0}", selectedNodes.Last().Value );

				equationText.text = sb.ToString();
			}
		}
	}
}
