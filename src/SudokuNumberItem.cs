/*
 * Controls one cell of a Sudoku grid. Its label shows a digit from 1 to 9 or nothing, and its Mark
 * sprite shows selection (yellow), an invalid value (red) or neither (white). Only one cell is
 * selected at a time, through the static Selected. Fixed cells ignore edits unless forced and
 * cannot stay selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class SudokuNumberItem : MonoBehaviour {
	public static SudokuNumberItem Selected;
	public static Dictionary<int, string> SudokuNumberMap;

	public UISprite Mark;
	public UILabel Label;
	public SudokuNumberItemType Type;

	public int Index;
	public int Number;
	public bool Invalid;

	static SudokuNumberItem() {
		SudokuNumberMap = new Dictionary<int, string>(16);
		for (int i = 1; i < 10; i++) {
			SudokuNumberMap[i] = i.ToString();
		}
	}

	/// <summary>
	/// Clears the shared selection whenever any cell is destroyed.
	/// </summary>
	void OnDestroy() {
		Selected = null;
	}

	public void SetType(SudokuNumberItemType type) {
		this.Type = type;
		switch (type) {
		case SudokuNumberItemType.Fixed:
			Label.color = Color.black;
			break;
		case SudokuNumberItemType.UserTyped:
			Label.color = Color.blue;
			break;
		}
	}

	/// <summary>
	/// Numbers outside 1-9, such as 0, clear the cell to 0 with an empty label; any accepted change
	/// resets Invalid.
	/// </summary>
	public void ChangeValue(int number, bool force = false) {
		if (Type == SudokuNumberItemType.UserTyped || force) {
			if (SudokuNumberMap.ContainsKey(number)) {
				Number = number;
				Label.text = SudokuNumberMap[number];
			} else {
				Number = 0;
				Label.text = string.Empty;
			}
			Invalid = false;
		}
	}

	public void SetSelected(bool select) {
		if (Type == SudokuNumberItemType.UserTyped) {
			if (select) {
				Mark.color = Color.yellow;
				Selected = this;
			} else if (Invalid) {
				Mark.color = Color.red;
			} else {
				Mark.color = Color.white;
			}
		} else if (select) {
			// Selecting a Fixed cell, as OnClick does, leaves no cell selected.
			Selected = null;
		}
	}

	public void SetInvalid(bool invalid) {
		if (Type == SudokuNumberItemType.UserTyped) {
			this.Invalid = invalid;
			if (Invalid) {
				Mark.color = Color.red;
			} else if (Selected != null && Selected.Index == Index) {
				Mark.color = Color.yellow;
			} else {
				Mark.color = Color.white;
			}
		}
	}

	void OnClick() {
		if (Selected != null) {
			Selected.SetSelected(false);
		}
		Selected = this;
		SetSelected(true);
	}

	public enum SudokuNumberItemType {
		Fixed,
		UserTyped
	}
}
