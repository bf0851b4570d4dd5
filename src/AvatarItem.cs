using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarItem : MonoBehaviour 
{
	public UISprite TheAvatar;

	public string SpriteName;
	public int Index;

	public AvatarChoosePanel ParentPanel;

	Color FadeColor = new Color (0.3f, 0.3f, 0.3f, 0.6f);

	static Dictionary<int, string> caches = new Dictionary<int, string>();
	public static string GetAvatarNameFromIndex(int i)
	{
		if (caches.ContainsKey (i))
		{
			return caches [i];
		}

		string sprite = string.Format("Avatar{0:D3}", i);
		caches [i] = sprite;
		return sprite;
	}

	public static string GetSystemAvatar(GameId gameId)
	{
		string sprite = string.Empty; 
		switch (gameId)
		{
			case GameId.CHESS: 
				sprite = "Chess"; break;
			case GameId.CHINESE_CHESS: 
				sprite = "CChess"; break;
			case GameId.MYSTERIOUS_CHESS: 
				sprite = "MChess"; break;
			case GameId.CARO: 
				sprite = "Caro"; break;
			default: 
				sprite = "Lobby"; 
				break;
		}

		return sprite;
	}

	public bool IsSelected
	{
		get;
		private set;
	}

	void OnClick()
	{
		ParentPanel.OnAvatarClick (this);

		#if !UNITY_EDITOR
		if (Constants.SOUND)
		{
			Sounds.Instance.Button.Play ();
		}
		#endif
	}

	public void SetSpriteName(string name)
	{
		SpriteName = name;
		TheAvatar.spriteName = name;
	}

	public void SetSelect(bool select)
	{
		IsSelected = select;

		if (select)
		{
			TheAvatar.color = Color.white;
		}
		else
		{
			TheAvatar.color = FadeColor;
		}
	}
}
