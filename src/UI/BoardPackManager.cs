/*
 * Lists the current pack's presets as pooled BoardPresetPreview rows. On enable it caches
 * GameManager's current pack and shows its name. Reorder, add and remove actions change that pack
 * in place and then rebuild the list. Loading looks up the preset's index in the pack, and
 * RebuildThumbnails renders every preset through the main camera.
 */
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
			yield return new WaitForEndOfFrame();

			// Recycles every pooled row before creating one per preset, so the list always matches
			// the pack.
			pool.RecycleAll();

			for (int i = 0; i < currentPack.Count; ++i)
			{
				BoardPresetPreview element = pool.Create<BoardPresetPreview>();
				// Keeps the display order the same as the pack order.
				element.transform.SetAsLastSibling();
				element.Preset = currentPack[i];
				element.Index = i;
				element.IsLoaded = GameManager.Instance.Board.LoadedPreset == currentPack[i];
			}
		}

		public void DecrementBoardIndex(BoardPresetPreview preview)
		{
			// Uses the preset's current position in the pack, whereas ChangeBoardIndex uses the
			// number typed in the row.
			MoveBoard( preview.Preset, currentPack.Presets.IndexOf( preview.Preset ) - 1 );
		}

		public void IncrementBoardIndex(BoardPresetPreview preview)
		{
			MoveBoard( preview.Preset, currentPack.Presets.IndexOf( preview.Preset ) + 1 );
		}

		public void ChangeBoardIndex(BoardPresetPreview preview)
		{
			MoveBoard( preview.Preset, preview.Index );
		}

		private void MoveBoard(BoardPreset preset, int index)
		{
			// Kept within the pack, so a move past either end leaves the board at that end.
			index = Mathf.Clamp( index, 0, currentPack.Count - 1 );
			currentPack.Remove( preset );
			currentPack.Insert( index, preset );
			Refresh();
		}

		public void AddBoard()
		{
			BoardPreset preset = ScriptableObject.CreateInstance<BoardPreset>();
			preset.name = "Board " + (currentPack.Count + 1);
			currentPack.Add( preset );
			Refresh();
		}

		public void RemoveBoard(GameObject go)
		{
			currentPack.Remove( go.GetComponent<BoardPresetPreview>().Preset );
			Refresh();
		}

		public void LoadBoard(GameObject go)
		{
			var elem = go.GetComponent<BoardPresetPreview>();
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
			Board board = GameManager.Instance.Board;
			BoardPreset loadedPreset = board.LoadedPreset;
			Camera camera = Camera.main;

			foreach (BoardPreset preset in currentPack)
			{
				board.Load( preset, true );
				// Quarter-resolution texture with a 24-bit depth buffer; a new one is created for
				// each preset.
				RenderTexture texture = new RenderTexture( Screen.width / 4, Screen.height / 4, 24 );
				camera.targetTexture = texture;
				camera.Render();
				// Cleared so the camera draws to the screen again.
				camera.targetTexture = null;
				preset.Thumbnail = texture;
			}

			// Reloads the board that was shown before, since each render loads a different preset.
			if (loadedPreset != null)
				board.Load( loadedPreset, true );
			Refresh();
		}
	}
}
