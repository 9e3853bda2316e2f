/*
 * Supplies the game's two colours from the current preset, or from editorPreset when
 * UseEditorPreset is set, and swaps the pair when FlipColors is set. Any change to the preset
 * index or to either flag calls Notify, which makes every ColorSchemeGraphic in the scene read its
 * colour again.
 */
using UnityEngine;

/// <summary>
/// A simple palette-swapping class.
/// </summary>
public class ColorScheme : MonoBehaviour {

  #region Inspector

  [SerializeField]
  private ColorSchemePreset editorPreset;
  [SerializeField]
  private ColorSchemePreset[] presets = new ColorSchemePreset[0];

  #endregion

  /// <summary>
  /// Index into presets that wraps in both directions.
  /// </summary>
  private int currentPresetIndex = 0;
  private bool flipColors;
  private bool useEditorPreset;

  #region Public Methods

  public bool FlipColors {
    get { return flipColors; }
    set {
      flipColors = value;
      Notify();
    }
  }

  public bool UseEditorPreset {
    get { return useEditorPreset; }
    set {
      useEditorPreset = value;
      Notify();
    }
  }

  public Color GetColor(ColorSchemePreset.ColorType type) {
    ColorSchemePreset preset = useEditorPreset ? editorPreset : presets[currentPresetIndex];
    switch (type) {
      case ColorSchemePreset.ColorType.Primary:
        // When flipped, asking for Primary returns the preset's Secondary, and the reverse for
        // Secondary.
        return flipColors ? preset.Secondary : preset.Primary;
      case ColorSchemePreset.ColorType.Secondary:
        return flipColors ? preset.Primary : preset.Secondary;
    }
    // Reached only for enum values other than the two handled above.
    return Color.clear;
  }

  #endregion

  private void Notify() {
    foreach (ColorSchemeGraphic graphic in FindObjectsOfType<ColorSchemeGraphic>()) {
      graphic.Refresh();
    }
  }

  public void PreviousPreset() {
    currentPresetIndex--;
    if (currentPresetIndex < 0) {
      // Wraps from the first preset to the last.
      currentPresetIndex = presets.Length - 1;
    }
    Notify();
  }

  public void NextPreset() {
    currentPresetIndex++;
    if (currentPresetIndex >= presets.Length) {
      currentPresetIndex = 0;
    }
    Notify();
  }

  public void PresetAtIndex(int index) {
    // Repeated subtraction wraps large indexes, so 7 with 3 presets gives 1. With no presets the
    // loop is skipped and the index is kept.
    while (presets.Length > 0 && index >= presets.Length) {
      index -= presets.Length;
    }

    currentPresetIndex = index;
    Notify();
  }
}
