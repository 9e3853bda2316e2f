using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class BoardPackManager : MonoBehaviour
	{
		[Header("Dependencies")]
		[SerializeField] private LibMeow.Pool pool;
		[SerializeField] private Text packName;

		[Header("Settings")]
		private BoardPresetPack currentPack;

		private void OnEnable()
		{
			currentPack = GameManager.Instance.CurrentPack;
			packName.text = currentPack.DisplayName;
			Refresh();
		}

		private void Refresh()
		{
			StartCoroutine( Refresh_CR() );
		}

		IEnumerator Refresh_CR()
		{
			// Waits a frame before recycling so the pool is rebuilt only after the current frame
			// has finished.
			yield return new WaitForEndOfFrame();

			pool.RecycleAll();

			for (int i = 0; i < currentPack.Count; ++i)
			{
				BoardPresetPreview element = pool.Create<BoardPresetPreview>();
				element.transform.SetAsLastSibling();
				element.Preset = currentPack[i];
				element.Index = i;
				// Marks the preview of the preset the board currently has loaded.
				element.IsLoaded = GameManager.Instance.Board.LoadedPreset == currentPack[i];
			}
		}

		public void DecrementBoardIndex(BoardPresetPreview preview)
		{
		}

		public void IncrementBoardIndex(BoardPresetPreview preview)
		{
		}

		public void ChangeBoardIndex(BoardPresetPreview preview)
		{
		}

		public void AddBoard()
		{
		}

		public void RemoveBoard(GameObject go)
		{
		}

		public void LoadBoard(GameObject go)
		{
			var elem = go.GetComponent<BoardPresetPreview>();
			// Looked up by preset rather than by the preview's Index, so the displayed number
			// cannot load the wrong board.
			int index = GameManager.Instance.CurrentPack.Presets.IndexOf( elem.Preset );
			if (index == -1)
			{
				Debug.LogErrorFormat( "Unable to load preset {0}", elem.Preset.name );
				return;
			}
			
			GameManager.Instance.LoadBoard( index, true );
		}

		public void RebuildThumbnails()
		{
		}
	}
}
