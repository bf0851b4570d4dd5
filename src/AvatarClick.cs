using UnityEngine;

public class AvatarClick : MonoBehaviour 
{
	public PanelChat PanelChat;

	void OnClick()
	{
		PanelChat.ShowMainProfile ();

		#if !UNITY_EDITOR
		if (Constants.SOUND)
		{
			Sounds.Instance.Button.Play ();
		}
		#endif
	}
}
