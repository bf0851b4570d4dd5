/*
 * Drives an offline Sudoku board of 81 cells: it generates a puzzle on a worker thread, copies it
 * into Items in row-major order, takes number input for the shared selected cell and checks the
 * board after each change. Only the first Show triggers generation. Each SetValue starts
 * testValidProcedure, which recomputes invalid marks and the full and allValid flags over several
 * frames. While that check runs, testingValid is non-null and further input is ignored.
 */
using UnityEngine;
using System.Collections;
using SudokuModel;
using System.Threading;

public class SukoduBoard : MonoBehaviour
{
    public UILabel ResultLb;
    public SudokuNumberItem[] Items;

    public OfflineDifficult OfflineDifficult
    {
        get;
        set;
    }

    private bool newGame = true;
    private bool full = false;
    private bool allValid = false;
    private Coroutine testingValid = null;
    /// <summary>
    /// Offsets of the nine cells of a 3x3 box from its top-left index in the 9-wide row-major
    /// layout; for top-left 30 they give 30, 31, 32, 39, 40, 41, 48, 49, 50.
    /// </summary>
    private static int[] localIndexOffsets = new int[] {
        0, 1, 2, 
        9, 10, 11, 
        18, 19, 20 };

    void Awake()
    {
        // Numbers each cell by its array position and resets it to an empty editable cell.
        for (int i = 0; i < Items.Length; ++i)
        {
            Items[i].Index = i;
            Items[i].SetType(SudokuNumberItem.SudokuNumberItemType.UserTyped);
            Items[i].ChangeValue(0, false);
        }
    }

    public void Show(OfflineDifficult difficult)
    {
        this.gameObject.SetActive(true);
        OfflineDifficult = difficult;

        // newGame makes only the first Show generate a board; later calls keep the current puzzle
        // and only update the difficulty used by the next GenerateBoard.
        if (newGame)
        {
            newGame = false;
            Root.RootStartCoroutine(postShow());
        }
    }

    private IEnumerator postShow()
    {
        yield return 0;

        GenerateBoard();
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void TriggerAds()
    {
        // Random.Range with floats returns a value in [0, 1], so video ads are requested roughly
        // one time in three.
        var val = UnityEngine.Random.Range(0f, 1f);
        if (val < 0.33f)
        {
            GroupController.GetInstance().Shop.ShowVideoAds();
        }
    }

    public void GenerateBoard()
    {
        // Stopping the check skips its final step that clears the handle, so the handle is cleared
        // here; otherwise SetValue would stay blocked.
        if (testingValid != null)
        {
            Root.RootStopCoroutine(testingValid);
            testingValid = null;
        }

        // Integer Random.Range excludes its maximum, so Easy gets 35–39, Medium 30–34 and Hard
        // 25–29; any other difficulty keeps 30.
        int spots = 30;
        switch (OfflineDifficult)
        {
            case OfflineDifficult.Easy:
                spots = UnityEngine.Random.Range(35, 40);
                break;
            case OfflineDifficult.Medium:
                spots = UnityEngine.Random.Range(30, 35);
                break;
            case OfflineDifficult.Hard:
                spots = UnityEngine.Random.Range(25, 30);
                break;
        }

        SudokuNumberItem.Selected = null;

        ResultLb.text = string.Empty;
        Root.RootStartCoroutine(generating(spots));
    }

    IEnumerator generating(int spots)
    {
        yield return 0;

        PanelLoading.GetInstance().Show();

        bool success = false;
        byte[,] data = null;
        bool done = false;
        string answer = string.Empty;

        // Generation runs on a pool thread and reports back only through the captured success,
        // data and done locals, which this coroutine polls once per frame.
        ThreadPool.QueueUserWorkItem(o =>
        {
            Sudoku s = new Sudoku();
            byte[,] d = new byte[9, 9];
            s.Data = d;

            var generation = s.Generate(spots, 1000000);
            if (generation.Item2)
            {

                d = s.Data;

                if (s.IsSudokuFeasible())
                {
                    success = true;
                    data = d;
                }
            }
            done = true;
        });

        // After 15 seconds of accumulated frame time the wait ends as a failure; the worker thread
        // itself is not stopped.
        float timeOut = 0f;
        while (!done)
        {
            yield return 0;

            timeOut += Time.deltaTime;
            if (timeOut > 15f)
            {
                done = true;
                success = false;
            }
        }

        yield return 0;

        if (success && data != null)
        {
            // Copies the 9x9 grid row by row into Items, so cell [i, j] lands at Items[i * 9 + j];
            // for example, [2, 4] lands at 22.
            int idx = 0;
            for (int i = 0; i < data.GetLength(0); ++i)
            {
                for (int j = 0; j < data.GetLength(1); ++j)
                {
                    var item = Items[idx++];
                    byte value = data[i, j];
                    item.SetSelected(false);
                    item.SetInvalid(false);
                    // Each cell is first written as a fixed clue; any value outside 1–9, such as
                    // 0, is then switched back to an editable blank.
                    item.SetType(SudokuNumberItem.SudokuNumberItemType.Fixed);
                    item.ChangeValue(value, true);

                    if (value < 1 || value > 9)
                    {
                        item.SetType(SudokuNumberItem.SudokuNumberItemType.UserTyped);
                    }
                }
            }

            if (!string.IsNullOrEmpty(answer))
            {
                Logger.Log(answer);
            }
        }
        else
        {
            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("sudoku_gen_error"), "Ok");
        }

        PanelLoading.GetInstance().Hide();
    }

    public void ClearSelected()
    {
        SetValue(0);
    }

    public void Set1()
    {
        SetValue(1);
    }

    public void Set2()
    {
        SetValue(2);
    }

    public void Set3()
    {
        SetValue(3);
    }

    public void Set4()
    {
        SetValue(4);
    }

    public void Set5()
    {
        SetValue(5);
    }

    public void Set6()
    {
        SetValue(6);
    }

    public void Set7()
    {
        SetValue(7);
    }

    public void Set8()
    {
        SetValue(8);
    }

    public void Set9()
    {
        SetValue(9);
    }

    /// <summary>
    /// Ignored while a check is running. A value of 0 clears the selected cell, 1–9 set it, and
    /// each change starts a new check.
    /// </summary>
    public void SetValue(int number)
    {
        if (testingValid != null)
        {
            return;
        }

        if (SudokuNumberItem.Selected != null)
        {
            SudokuNumberItem.Selected.ChangeValue(number, false);

            testValid();
        }
        else
        {
            Toast.Instance.Show(Localization.Get("sudoku_select_to_change"), 2f);
        }
    }

    void testValid()
    {
        if (testingValid == null)
            testingValid = Root.RootStartCoroutine(testValidProcedure());
    }

    /// <summary>
    /// Clears all marks, then flags duplicate pairs in rows, columns and boxes, with the passes
    /// spread across frames. Empty cells are skipped, so a partly filled board can still count as
    /// valid. The win text appears only when no cell is 0 and nothing clashes.
    /// </summary>
    IEnumerator testValidProcedure()
    {
        allValid = true;

        int i;

        for (i = 0; i < Items.Length; i++)
        {
            Items[i].SetInvalid(false);
        }

        yield return 0;

        for (i = 0; i < 81; i += 9)
        {
            testHLine(i);
        }

        yield return 0;

        for (i = 0; i < 9; ++i)
        {
            testVLine(i);
        }

        yield return 0;

        // Visits the nine box top-left indices. i steps by 3 and, on reaching a nonzero multiple
        // of 9, jumps two rows, giving 0, 3, 6, 27, 30, 33, 54, 57, 60. At 63 the jump reaches 81
        // and ends the loop.
        for (i = 0; i <= 80;)
        {
            if (i > 0 && i % 9 == 0)
            {
                i += 18;
            }
            if (i > 80)
            {
                break;
            }
            testLocalSquare(i);
            i += 3;
        }

        yield return 0;

        full = true;
        for (i = 0; i < Items.Length; ++i)
        {
            // if detect the slot which contains a spot, set full to be false
            if (Items[i].Number == 0)
            {
                full = false;
                break;
            }
        }

        yield return 0;

        if (full && allValid)
        {
            ResultLb.text = Localization.Get("puzzle_win");
            if (Constants.SOUND)
                Sounds.Instance.Win.Play();

        }
        else
        {
            ResultLb.text = string.Empty;

            if (!allValid && Constants.SOUND)
                Sounds.Instance.Wrong.Play();
        }

        // Clearing the handle here lets SetValue accept input again.
        testingValid = null;
    }

    /// <summary>
    /// Compares every pair of cells in the row starting at startIndex, skipping blanks, and marks
    /// both cells of any equal pair; three equal cells mark all three.
    /// </summary>
    private void testHLine(int startIndex)
    {
        for (int i = startIndex; i < startIndex + 8; ++i)
        {
            if (Items[i].Number == 0)
            {
                continue;
            }
            for (int j = i + 1; j < startIndex + 9; ++j)
            {
                if (Items[i].Number == Items[j].Number)
                {
                    Items[i].SetInvalid(true);
                    Items[j].SetInvalid(true);
                    allValid = false;
                }
            }
        }
    }

    /// <summary>
    /// Does the same pairwise check down column startIndex (0–8), stepping by 9; i stops before 72
    /// because a last-row cell has no cell below it.
    /// </summary>
    private void testVLine(int startIndex)
    {
        for (int i = startIndex; i < 72; i += 9)
        {
            if (Items[i].Number == 0)
            {
                continue;
            }
            for (int j = i + 9; j < 81; j += 9)
            {
                if (Items[i].Number == Items[j].Number)
                {
                    Items[i].SetInvalid(true);
                    Items[j].SetInvalid(true);
                    allValid = false;
                }
            }
        }
    }

    /// <summary>
    /// Does the pairwise check over the box whose top-left is topLeftIndex, reaching its nine cells
    /// through localIndexOffsets.
    /// </summary>
    private void testLocalSquare(int topLeftIndex)
    {
        for (int i = 0; i < localIndexOffsets.Length - 1; ++i)
        {
            int iIdx = topLeftIndex + localIndexOffsets[i];
            if (Items[iIdx].Number == 0)
            {
                continue;
            }

            for (int j = i + 1; j < localIndexOffsets.Length; ++j)
            {
                int jIdx = topLeftIndex + localIndexOffsets[j];

                if (Items[iIdx].Number == Items[jIdx].Number)
                {
                    Items[iIdx].SetInvalid(true);
                    Items[jIdx].SetInvalid(true);
                    allValid = false;
                }
            }
        }
    }

    public void ShowHelp()
    {
        DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("sudoku_help"), "Ok");
    }
}
