/*
 * Shows or hides its game object by toggling its active state.
 */
using UnityEngine;

public class MainGroup : MonoBehaviour
{
	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
