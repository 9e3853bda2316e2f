/*
 * Sets the RectTransform width so that a canvas of the given native height keeps the screen's
 * aspect ratio; it runs on enable in both edit and play mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class WorldCanvasScaler : MonoBehaviour
{
	[SerializeField] private Vector2 native = Vector2.zero;

	private void OnEnable()
	{
		UpdateCanvasSize();
	}
	private void UpdateCanvasSize()
	{
		RectTransform rect = GetComponent<RectTransform>();

		// Example: native height 1080 on a 2400×1080 screen gives alpha 1 and width 2400. native.x
		// plus the offset equals that width, and the height is left unchanged.
		float alpha = native.y / Screen.height;

		float width = Screen.width * alpha;
		float widthOffset = width - native.x;

		Vector2 size = rect.sizeDelta;
		size.x = native.x + widthOffset;
		rect.sizeDelta = size;
	}
}
