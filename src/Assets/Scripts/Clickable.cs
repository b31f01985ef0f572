/*
 * Reports whether this object was clicked with the left button this frame, as seen through
 * activeCamera.
 */
using UnityEngine;

public class Clickable : MonoBehaviour
{
	public Camera activeCamera;

	public bool Clicked()
	{
		if (!Input.GetMouseButtonDown(0))
			return false;

		// A click outside the camera's viewport, for example at viewport x 1.2, is rejected; only
		// then is the world point tested against this object's Collider2D.
		Vector3 viewportPoint = activeCamera.ScreenToViewportPoint(Input.mousePosition);
		if (!new Rect(0, 0, 1, 1).Contains(viewportPoint))
			return false;

		var mousePos = activeCamera.ScreenToWorldPoint(Input.mousePosition);
		Vector2 point = new Vector2(mousePos.x, mousePos.y);

		return GetComponent<Collider2D>().OverlapPoint(point);
	}
}
