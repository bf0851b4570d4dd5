/*
 * Pages through an array of help objects one at a time, showing only the current page; stepping to
 * an index outside the array (past the last page or negative) closes the whole panel.
 */
using UnityEngine;

public class PanelHelpContact : MonoBehaviour {
	public GameObject[] Helps;
	private int currentHelp;

	public void Hide()
	{
		gameObject.SetActive (false);
	}

	public void Show()
	{
		gameObject.SetActive (true);
		ShowHelp (0);
	}

	public void NextHelp()
	{
		ShowHelp (currentHelp + 1);
	}

	/// <summary>
	/// Every page is hidden first. Example: with 3 pages, NextHelp from index 2 asks for 3, which
	/// is out of range, so the panel hides.
	/// </summary>
	public void ShowHelp(int index)
	{
		currentHelp = index;
		for(int i = 0, size = Helps.Length; i< size;i++)
		{
			Helps [i].SetActive (false);
		}
		if(index >= 0 && index < Helps.Length)
		{
			Helps [index].SetActive (true);
		}else
		{
			Hide ();
		}
	}
}
