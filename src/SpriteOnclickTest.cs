/*
 * Moves Pointer to the world position of the current touch when clicked, and logs it.
 */
using UnityEngine;

public class SpriteOnclickTest : MonoBehaviour 
{
	public Transform Root;
	public Transform Pointer;
	public Camera _camera;
	private void OnClick()
	{
		if (UICamera.currentTouch != null)
		{
			// The touch position is in screen pixels, so it is converted with the assigned camera.
			Vector3 point = _camera.ScreenToWorldPoint (UICamera.currentTouch.pos);
			Pointer.position = point;
			Debug.Log ("Screen point " + point);
		} 
		else 
		{
			Debug.Log ("Clicked");
		}
	}
}
