/*
 * One row of the pack list, showing a preset's name, index and thumbnail. Setting Preset or Index
 * redraws it, so Preset must be set before Index because Refresh reads preset.name. IsLoaded
 * colours the name yellow for the loaded preset and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class BoardPresetPreview : MonoBehaviour
	{
		[Header("Dependencies")]
		[SerializeField] private Text presetName;
		[SerializeField] private InputField indexField;
		[SerializeField] private RawImage thumbnail;

		private BoardPreset preset;
		private int index;

		public BoardPreset Preset
		{
			get { return preset; }
			set
			{
				preset = value;
				Refresh();
			}
		}

		public bool IsLoaded { set { presetName.color = value ? Color.yellow : Color.white; } }

		public int Index
		{
			// Reads the field's text, not the stored index, so it returns whatever the field
			// shows; int.Parse throws on text that is not a number.
			get { return int.Parse( indexField.text ); }
			set
			{
				index = value;
				Refresh();
			}
		}

		private void OnEnable()
		{
			// The index field starts read-only each time the row is enabled.
			indexField.interactable = false;
		}

		public void Refresh()
		{
			presetName.text = preset.name;
			if (indexField != null)
				indexField.text = index.ToString();
			thumbnail.texture = preset.Thumbnail;
		}
	}
}
