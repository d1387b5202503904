/*
 * Keeps panels anchored to the screen's safe area by converting it to normalized anchors whenever
 * it changes. For example, a 2436x1125 screen with a 132-pixel left inset gives anchorMin.x of
 * 132/2436, about 0.054.
 */
using UnityEngine;

public class UISafeAreaResizer : MonoBehaviour {
	public RectTransform[] panels;
	/// <summary>
	/// The empty starting rect differs from any real safe area, so the first Update applies the
	/// anchors.
	/// </summary>
	private Rect _lastSafeArea = new Rect(0, 0, 0, 0);

	private void ApplySafeArea(Rect area)
	{
		var anchorMin = area.position;
		var anchorMax = area.position + area.size;
		anchorMin.x /= Screen.width;
		anchorMin.y /= Screen.height;
		anchorMax.x /= Screen.width;
		anchorMax.y /= Screen.height;

		ApplyAnchorsToPanels(anchorMin, anchorMax);

		_lastSafeArea = area;
	}

	private void ApplyAnchorsToPanels(Vector2 anchorMin, Vector2 anchorMax)
	{
		for (int i = 0, count = panels.Length; i < count; i++) {
			panels[i].anchorMin = anchorMin;
			panels[i].anchorMax = anchorMax;
		}
	}

	private void Update()
	{
		if(panels == null)
			return;

		Rect area = Screen.safeArea;
		if (Screen.safeArea != _lastSafeArea) {
			ApplySafeArea(area);
		}
	}
}
