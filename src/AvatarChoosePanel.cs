/*
 * Shows a scrollable grid of avatar choices and reports the picked one to the profile panel. Show
 * activates the panel and, when the table has no children yet, starts init as a coroutine on Root.
 * init scales the prefab to the screen width, creates NumberOfAvatars items, and applies any
 * selection requested before the items existed. currentItem and selectedIndex are shared by
 * selection, clicks and hiding, and OkClick passes the chosen sprite and index to Profile before
 * hiding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarChoosePanel : MonoBehaviour
{
	public int NumberOfAvatars = 115;
	public int SceneWidth = 720;
	public PanelProfile Profile;
	public UIScrollView ScrollView;
	public UIScrollBar ScrollBar;
	public UITable Table;
	public GameObject AvatarPrefab;

	System.Collections.IEnumerator init()
	{
		if (Table.transform.childCount == 0)
		{
			if (Root.GetDimension ().width != SceneWidth)
			{
				// The prefab is rescaled before any item is created, so every copy inherits the
				// scale; for example, with a root width of 1080, the rate is 720 / 1080 ≈ 0.667.
				float rate = (float)SceneWidth / (float)(Root.GetDimension().width);
				AvatarPrefab.transform.localScale = new Vector3 (rate, rate, 1);
			}

			yield return 0;

			Items = new AvatarItem[NumberOfAvatars];

			for (int i = 0; i < NumberOfAvatars; i++)
			{
				GameObject go = NGUITools.AddChild (Table.gameObject, AvatarPrefab);
				AvatarItem avatar = go.GetComponent<AvatarItem> ();
				// Index must match the array slot, because OnAvatarClick and Profile look items up
				// by it.
				avatar.Index = i;
				avatar.ParentPanel = this;
				avatar.SetSpriteName (AvatarItem.GetAvatarNameFromIndex (i));
				Items [i] = avatar;
			}

			// Honours a selection that SetSelected stored while Items was still null.
			if (selectedIndex != -1)
			{
				SetSelected(selectedIndex);	
			}
		}

		yield return 0;

		// Layout runs one frame after the children are added.
		Table.Reposition ();
		ScrollView.ResetPosition ();
	}

	public void Show()
	{
		gameObject.SetActive (true);

		if (Table.transform.childCount == 0)
		{
			Root.RootStartCoroutine (init ());
		}
	}

	AvatarItem currentItem;
	AvatarItem[] Items;
	int selectedIndex = -1;

	public void SetSelected(int index)
	{
		if (currentItem != null)
		{
			currentItem.SetSelect (false);
		}

		// If the grid is not built yet, only the index is kept, and init applies it later.
		if (Items == null || Items.Length == 0) 
		{
			selectedIndex = index;
			return;
		}

		currentItem = Items [index];
		currentItem.SetSelect (true);

		Root.RootStartCoroutine (centerItem(index));
	}

	/// <summary>
	/// Waits two frames so the table layout settles, then scrolls in proportion to the index; for
	/// example, index 57 of 115 gives about 0.496.
	/// </summary>
	System.Collections.IEnumerator centerItem(int index)
	{
		yield return 0;
		yield return 0;
		ScrollBar.value = (float)index / (float)Items.Length;
	}

	public void ForceHide()
	{
		gameObject.SetActive (false);

		if (currentItem != null)
		{
			currentItem.SetSelect (false);
			currentItem = null;
		}
	}

	public void Hide()
	{
		ForceHide ();
		Profile.RefreshProfileScrollView ();
	}

	public void OnAvatarClick(AvatarItem avatar)
	{
		if (currentItem != null)
		{
			currentItem.SetSelect (false);
		}

		currentItem = Items [avatar.Index];
		currentItem.SetSelect (true);
	}

	public void OkClick()
	{
		if (currentItem != null)
		{
			Profile.OnChooseAvatar (currentItem.SpriteName, currentItem.Index);
		}

		Hide ();
	}
}
