/*
 * Drives offline games end to end through the client scene that World loads, stepping frames until
 * a board or dialog reaches the expected state. Chess moves go through Tap, which taps a piece
 * again on each frame until the destination marker exists, so moves wait for animations.
 * TwoPlayerChess plays a whole move list and returns the game-over text. The Caro, Chinese chess
 * and Sudoku cases drive their own boards, and Solve supports the Sudoku case by completing the
 * shown grid.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Offline games through GeneralBoard.PlayOffline and the boards' own taps, as the scene's buttons
/// and pieces call them.
/// </summary>
public class OfflineTests
{
    /// <summary>
    /// The chess and Caro cases wait for this dialog to become active and then read its Content.
    /// </summary>
    static DialogGameOver GameOver => DialogManager.Instance.GameOver;

    static void Tap(World world, ChessBoard board, int from, int to)
    {
        // Taps wait for the board's animations, as a player would.
        world.Until(() =>
        {
            // The piece is tapped again on every frame; the loop ends only once a
            // ChessPossibleMove with Index == to exists, so the click that follows lands on a
            // shown marker.
            board.PieceClicked(from);
            return board.HelperUI.GetComponentsInChildren<ChessPossibleMove>().Any(m => m.Index == to);
        });
        board.PossibleMoveClicked(to);
    }

    /// <summary>Two players on the offline chess board tap the moves (from, to, ...); returns the game-over text.</summary>
    static string TwoPlayerChess(params int[] moves)
    {
        using (var world = new World())
        {
            world.Start();
            var offline = world.Game.OfflineBoard;
            offline.PlayOffline(GameId.CHESS, OfflineGameMode.P2P);
            // Moves come in from/to pairs. Indices run by rank from a1 = 0 to h8 = 63, so 13 is f2
            // (1 * 8 + 5) and 21 is f3.
            for (int i = 0; i < moves.Length; i += 2)
                Tap(world, offline.ChessBoard, moves[i], moves[i + 1]);
            // The move list must end the game, or this wait fails after World.Until's default
            // timeout.
            world.Until(() => GameOver.gameObject.activeSelf);
            return GameOver.Content.text;
        }
    }

    [Fact]
    public void FoolsMateEndsTheGameWithItsReason()
    {
        // f3 e5 g4 Qh4 mate.
        Assert.Equal("Player 2 wins (game over). Score 0 - 1", TwoPlayerChess(13, 21, 52, 36, 14, 30, 59, 31));
    }

    [Fact]
    public void StalemateShowsTheDrawDialog()
    {
        // The shortest stalemate: e3 a5 Qh5 Ra6 Qxa5 h5 h4 Rah6 Qxc7 f6 Qxd7+ Kf7 Qxb7 Qd3 Qxb8 Qh7 Qxc8 Kg6 Qe6.
        Assert.Equal("Draw (stalemate). Score 0 - 0", TwoPlayerChess(12, 20, 48, 32, 3, 39, 56, 40, 39, 32, 55, 39, 15, 31, 40, 47,
            32, 50, 53, 45, 50, 51, 60, 53, 51, 49, 59, 19, 49, 57, 19, 55, 57, 58, 53, 46, 58, 44));
    }

    [Fact]
    public void PromotionThroughTheDialogThatMatesEndsTheGame()
    {
        using (var world = new World())
        {
            world.Start();
            var offline = world.Game.OfflineBoard;
            offline.PlayOffline(GameId.CHESS, OfflineGameMode.P2P);
            var board = offline.ChessBoard;
            ((IBoard)board).OnMatchStart("k7/4P3/1K6/8/8/8/8/8 w - - 0 1");
            // e7 is 6 * 8 + 4 = 52 and e8 is 60, so this is the promoting push that opens
            // PromoteDialog.
            Tap(world, board, 52, 60);
            world.Until(() => board.PromoteDialog.gameObject.activeSelf);
            // OK confirms the dialog's current choice, and the assertion needs that piece to give
            // mate from e8.
            board.PromoteDialog.OkClick();
            world.Until(() => GameOver.gameObject.activeSelf);
            Assert.StartsWith("Player 1 wins", GameOver.Content.text);
        }
    }

    [Fact]
    public void ChineseChessComputerRepliesToTheCannon()
    {
        using (var world = new World())
        {
            world.Start();
            var offline = world.Game.OfflineBoard;
            offline.PlayOffline(GameId.CHINESE_CHESS, OfflineGameMode.PlayerFirst, OfflineDifficult.Easy);
            var board = offline.CChessBoard;
            world.Run(0.3f);
            board.PieceClicked(19);
            Assert.Equal(12, board.HelperUI.GetComponentsInChildren<CChessPossibleMove>().Length);
            board.PossibleMoveClicked(22);
            // The computer's turn shows Player2's side icon and the turn coming back shows
            // Player1's, and the reply may take up to 15 s. After that the input mask must be off
            // so the player can tap again.
            world.Until(() => offline.Player2.SideIcon.gameObject.activeSelf);
            world.Until(() => offline.Player1.SideIcon.gameObject.activeSelf, 15);
            Assert.False(offline.InputMask.activeSelf);
        }
    }

    [Fact]
    public void CaroFiveInARowWinsForTwoPlayers()
    {
        using (var world = new World())
        {
            world.Start();
            var offline = world.Game.OfflineBoard;
            offline.PlayOffline(GameId.CARO, OfflineGameMode.P2P);
            var board = offline.CaroBoard;
            // Taps alternate between players. Even i go to player 1 at (5 + i / 2, 9) and odd i go
            // to player 2 at (5 + i / 2, 10). Player 1 gets (5,9), (6,9), (7,9), (8,9), and i = 8
            // adds (9,9) for five in a line, while player 2 has only four.
            for (int i = 0; i < 9; i++)
            {
                int index = board.GetIndex(5 + i / 2, i % 2 == 0 ? 9 : 10);
                // The second tap on a point plays it.
                world.Until(() =>
                {
                    board.ReportBoardClick(board.GetPositionFromIndex(index));
                    // A point counts as played once a CaroPiece with its index sits under
                    // ActivePieces.
                    return board.ActivePieces.GetComponentsInChildren<CaroPiece>().Any(p => p.Index == index);
                });
            }
            world.Until(() => GameOver.gameObject.activeSelf);
            Assert.StartsWith("Player 1 wins", GameOver.Content.text);
        }
    }

    [Fact]
    public void SudokuShowsAWrongNumberAndWinsWhenSolved()
    {
        using (var world = new World())
        {
            world.Start();
            var sudoku = world.Game.SudokuBoard;
            var offline = Commands.Find("PanelCreateMatchOffline").GetComponent<PanelCreateMatchOffline>();
            offline.Show();
            // Hard difficulty is picked before the game through the host's pick command, which
            // finds objects by name.
            world.Command("pick DifficultList Hard");
            world.Command("pick PanelCreateMatchOffline/GamesList Sudoku");
            // Once Sudoku is chosen the mode list is hidden, so CreateMatch follows with no mode
            // picked.
            Assert.False(offline.ModeList.gameObject.activeSelf);
            offline.CreateMatch();
            // A loaded puzzle means at least one given number is shown and the loading screen is
            // gone.
            world.Until(() => sudoku.Items.Count(i => i.Number != 0) > 0 && !world.Game.Loading.gameObject.activeSelf);
            var grid = sudoku.Items.Select(i => i.Number).ToArray();
            // Hard is expected to give 25 to 29 givens. ToArray makes grid a separate array, so
            // Solve fills it without touching the board.
            Assert.InRange(grid.Count(n => n != 0), 25, 29);
            Assert.True(Solve(grid));

            var blanks = sudoku.Items.Where(i => i.Number == 0).ToList();
            var first = blanks[0];
            // The wrong number is a given from the first blank's row (Index / 9) or column (Index
            // % 9), so it must conflict there.
            int wrong = sudoku.Items.First(i => i.Number != 0 && (i.Index / 9 == first.Index / 9 || i.Index % 9 == first.Index % 9)).Number;
            first.gameObject.SendMessage("OnClick");
            sudoku.SetValue(wrong);
            world.Run(0.1f);
            Assert.True(first.Invalid);
            // The loop also revisits first and replaces the wrong number with the solution's.
            foreach (var cell in blanks)
            {
                cell.gameObject.SendMessage("OnClick");
                sudoku.SetValue(grid[cell.Index]);
                world.Run(0.1f);
            }
            world.Until(() => sudoku.ResultLb.text == "Solved!");
        }
    }

    /// <summary>
    /// Backtracking solver over a row-major 81-cell array in which 0 means blank. It fills the
    /// first blank with each digit that clashes with nothing in its row, column or 3x3 box and
    /// recurses. It resets the cell to 0 before returning false, so the caller can try its next
    /// digit. On true, g holds the full solution.
    /// </summary>
    static bool Solve(int[] g)
    {
        int at = System.Array.IndexOf(g, 0);
        if (at < 0) return true;
        for (int n = 1; n <= 9; n++)
        {
            bool ok = true;
            for (int k = 0; k < 9 && ok; k++)
                ok = g[at / 9 * 9 + k] != n && g[k * 9 + at % 9] != n && g[(at / 27 * 3 + k / 3) * 9 + at % 9 / 3 * 3 + k % 3] != n;
            if (!ok) continue;
            g[at] = n;
            if (Solve(g)) return true;
        }
        g[at] = 0;
        return false;
    }
}
