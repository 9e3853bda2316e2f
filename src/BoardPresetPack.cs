/*
 * An asset holding an ordered, named list of presets, with every ICollection member forwarded to
 * Presets, plus an index accessor and Insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class BoardPresetPack : ScriptableObject, ICollection<BoardPreset>
{
    public string DisplayName = string.Empty;
    public List<BoardPreset> Presets = new List<BoardPreset>();

    public BoardPreset this[int i]
    {
        get { return Presets[i]; }
        set { Presets[i] = value; }
    }

    public int Count => Presets.Count;

    /// <summary>
    /// The pack can always be changed; no member checks this flag.
    /// </summary>
    public bool IsReadOnly => false;

    public void Insert(int index, BoardPreset item) => Presets.Insert(index, item);
    public void Add(BoardPreset item) => Presets.Add(item);
    public void Clear() => Presets.Clear();
    public bool Contains(BoardPreset item) => Presets.Contains(item);
    public void CopyTo(BoardPreset[] array, int arrayIndex) => Presets.CopyTo(array, arrayIndex);
    public IEnumerator<BoardPreset> GetEnumerator() => Presets.GetEnumerator(); 
    public bool Remove(BoardPreset item) => Presets.Remove(item);
    IEnumerator IEnumerable.GetEnumerator() => Presets.GetEnumerator();
}
