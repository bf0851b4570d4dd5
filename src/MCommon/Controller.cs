/*
 * Keeps the rule state of one game for EngineCoUp: the side to move, a move count, a run of
 * consecutive checks per side and the piece that moved last. Init parses position text into Board
 * pieces and resets that state. The other methods use the board field Init sets, so Init must run
 * before them. Legal moves come from MChess.Rules candidates. Each candidate is applied with
 * BoardAfterVirtualMove, tested for king safety by scanning board.cells, and undone with
 * BoardBeforeVirtualMove, so the board is as before when each method returns. Squares are packed
 * as x * 10 + y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MCommon
{
    public class Controller
    {
        /// <summary>
        /// Longest allowed run of consecutive checks by one side. CheckOpBoss refuses the move that
        /// would go past it, and GetHintMovesOfPiece hides such moves once a side's run reaches it.
        /// </summary>
        public const int MAX_CHECK = 5;
        public EngineState engineState;
        private EngineCoUp engine;
        private MChess.Rules rules;
        private Board board;
        /// <summary>
        /// Side to move, compared with PieceColor values. InitPieces reads it from the position
        /// text and CalTurn flips it.
        /// </summary>
        private int typeTurn;
        private int totalTurn;

        /// <summary>
        /// Whether the previous CheckOpBoss call for red found a check. Together with nRedCheck it
        /// forms red's run of consecutive checks, and the black fields mirror it.
        /// </summary>
        private bool redCheckPreviousTurn;
        private bool blackCheckPreviousTurn;
        private int nRedCheck;
        private int nBlackCheck;
        /// <summary>
        /// Piece of the last accepted move, set by EngineCoUp; InCheck uses it to skip a face-down
        /// piece.
        /// </summary>
        private Piece currentPiece;

        public Controller(EngineCoUp engine)
        {
            this.engine = engine;
            this.rules = new MChess.Rules();
        }

        /// <summary>
        /// Default start position: rows are split by '/', a digit skips that many empty columns, a
        /// letter is a piece id whose case sets its color, and the number after the space is the
        /// side to move. The trailing '/' yields an empty last row that adds no pieces.
        /// </summary>
        public static string FEN = "QIFBKBFIQ/9/1D5D1/M1M1M1M1M/9/9/m1m1m1m1m/1d5d1/9/qifbkbfiq/ 0";

        /// <summary>
        /// Builds pieces from position text without touching the board, and also sets the side to
        /// move. The row index becomes y and the column reached becomes x. Example: row 2 "1D5D1"
        /// skips one column, puts D at x 1 (packed 12), skips five, puts D at x 7 (packed 72), then
        /// skips one. Each character is parsed alone, so an empty run must fit in one digit, and
        /// the packed form needs y below 10.
        /// </summary>
        public List<Piece> InitPieces(string fen)
        {
            List<Piece> pieces = new List<Piece>();
            string[] specs = fen.Split(' ');
            typeTurn = 0;
            if (specs[1] != null)
            {
                typeTurn = int.Parse(specs[1]);
            }
            string[] rows = specs[0].Split('/');
            int posX = 0;
            for (int posY = 0; posY < rows.Length; posY++)
            {
                posX = 0;
                foreach (char pos in rows[posY].ToCharArray())
                {
                    int intValue;
                    bool result = Int32.TryParse(pos.ToString(), out intValue);
                    if (result)
                    {
                        for (int j = 0; j < intValue; j++)
                        {
                            posX++;
                        }
                    }
                    else
                    {
                        Piece piece = new Piece(pos.ToString(), posX * 10 + posY);
                        pieces.Add(piece);
                        posX++;
                    }
                }
            }
            return pieces;
        }

        /// <summary>
        /// Replaces the board's piece list, places each piece in its cell and resets state,
        /// counters and last piece, so a second call starts a fresh game on the same board.
        /// </summary>
        public void Init(Board board, string fen)
        {
            this.board = board;
            board.pieces = InitPieces(fen);
            for (int i = 0; i < board.pieces.Count(); i++)
            {
                var piece = board.pieces[i];
                board.UpdatePieceInCell(piece);
            }

            this.engineState = EngineState.START;
            this.totalTurn = 0;
            this.redCheckPreviousTurn = false;
            this.blackCheckPreviousTurn = false;
            this.nRedCheck = 0;
            this.nBlackCheck = 0;
            this.currentPiece = null;

        }

        public void PrintBoard(Board board)
        {
            var pieces = board.pieces;
            foreach (var piece in pieces)
            {
                var pieceId = piece.GetPieceIdString();
            }


        }

        public int GetTurn()
        {
            return typeTurn;
        }

        public int GetTotalTurn()
        {
            return totalTurn;
        }

        /// <summary>
        /// Any value other than RED becomes RED, so after the first flip the turn is always one of
        /// the two colors.
        /// </summary>
        public void CalTurn()
        {
            if (typeTurn == PieceColor.RED)
            {
                typeTurn = PieceColor.BLACK;
            }
            else
            {
                typeTurn = PieceColor.RED;
            }
        }

        public void IncreaseTurn()
        {
            totalTurn++;
        }

        /// <summary>
        /// Kings share the id K, and the lowercase form is black, matching Piece.GetPieceColor.
        /// GetPieceIdOpBoss returns the other case.
        /// </summary>
        public string GetPieceIdBoss(int myColor)
        {
            if (myColor == PieceColor.BLACK)
                return PieceId.K.ToString().ToLower();
            else 
                return PieceId.K.ToString();
        }

        public string GetPieceIdOpBoss(int myColor)
        {
            if (myColor == PieceColor.BLACK)
                return PieceId.K.ToString();
            else
                return PieceId.K.ToString().ToLower();
        }

        public void SetCurrentPiece(Piece piece)
        {
            this.currentPiece = piece;
        }

        public Piece GetCurrentPiece()
        {
            return this.currentPiece;
        }

        /// <summary>
        /// Only the piece's current square is tested with IsInside, and the result is true whenever
        /// that passes. The target goes straight to board.UpdatePiece; EngineCoUp checks it against
        /// the rule moves before calling.
        /// </summary>
        public bool MoveChessWithPiece(Board board, Piece piece, int newPosX, int newPosY)
        {
            if (!board.IsInside(piece.GetPosX(), piece.GetPosY())) {
                return false;
            }

            board.UpdatePiece(engine, piece, newPosX, newPosY, false);
            return true;
        }

        public bool MoveChessWithXY(Board board, int currentPosX, int currentPosY, int newPosX, int newPosY)
        {
            var piece = board.GetPiece(currentPosX, currentPosY);
            if (piece == null) {
                return false;
            }
            

            return MoveChessWithPiece(board, piece, newPosX, newPosY);
        }

        /// <summary>
        /// Same as MoveChessWithXY with packed squares: 47 decodes to x 4, y 7.
        /// </summary>
        public bool MoveChessWithPos(Board board, int currentPosXY, int newPosXY)
        {
            int currentPosX = currentPosXY / 10;
            int currentPosY = currentPosXY % 10;
            int newPosX = newPosXY / 10;
            int newPosY = newPosXY % 10;
            var piece = board.GetPiece(currentPosX, currentPosY);
            if (piece == null) {
                return false;
            }
            return MoveChessWithPiece(board, piece, newPosX, newPosY);
        }

        public List<int[]> GetMovesOfPiece(Board board, Piece piece)
        {
            return rules.GetNextMove(board, piece, piece.GetPosX(), piece.GetPosY());
        }

        /// <summary>
        /// Returns the rule moves of the piece at (posX, posY) that leave the side to move out of
        /// check, or an empty list for an empty cell. CheckBoss tests the side to move, not the
        /// piece's color, so the result fits only a piece of the side to move; EngineCoUp checks
        /// this before calling.
        /// </summary>
        public List<int[]> GetHintMovesOfPiece(Board board, int posX, int posY)
        {
            var piece = board.GetPiece(posX, posY);
            if (piece == null)
                return new List<int[]>();

            List<int[]> moves = new List<int[]>();

            var hintMoves = rules.GetNextMove(board, piece, piece.GetPosX(), piece.GetPosY()).ToList();

            int turn = piece.GetPieceColor();
            bool inCheck = false;
            if (turn == PieceColor.RED)
            {
                // When a side has already given MAX_CHECK checks in a row, a move that lets this
                // piece attack the enemy king again is dropped as well.
                if (this.nRedCheck == Controller.MAX_CHECK) {
                    inCheck = true;
                }
            }
            else{
                if (this.nBlackCheck == Controller.MAX_CHECK) {
                    inCheck = true;
                }
            }

            int prevX = piece.GetPosX();
            int prevY = piece.GetPosY();
            if (!inCheck)
            {
                for (int i = 0; i < hintMoves.Count(); i++)
                {
                    var pos = hintMoves[i];
                    // The target's occupant, possibly null, is read before the move and handed to
                    // both the apply and the undo call.
                    var opPiece = board.GetPiece(pos[0], pos[1]);
                    board.BoardAfterVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);
                  
                    if (!CheckBoss()) {
                        moves.Add(pos);
                    }
                    board.BoardBeforeVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);
                }

                return moves;
            }
            else
            {
                // The opposing king's square is read once, before any candidate is applied.
                var opBossId = GetPieceIdOpBoss(turn);
                var opBossPiece = board.GetPieceBossFromPieceId(opBossId);
                int opBossX = opBossPiece.GetPosX(), opBossY = opBossPiece.GetPosY();
                for (int i = 0; i < hintMoves.Count(); i++)
                {
                    var pos = hintMoves[i];
                    var opPiece = board.GetPiece(pos[0], pos[1]);
                    board.BoardAfterVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);

                    // Moves are recomputed with the piece on its new square. If any of them
                    // reaches the opposing king, the move would be one more check and is dropped.
                    var nextMoves = rules.GetNextMove(board, piece, piece.GetPosX(), piece.GetPosY()).ToList();
                    bool canAdd = true;
                    foreach (var position in nextMoves)
                    {
                        if (position[0] == opBossX && position[1] == opBossY)
                        {
                            canAdd = false;
                            break;
                        }
                    }
                    if (canAdd && !CheckBoss()) {
                        moves.Add(pos);
                    }

                    // revert board
                    board.BoardBeforeVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);
                }
                return moves;
            }
        }


        /// <summary>
        /// Returns null rather than an empty list for an empty cell; the move command in EngineCoUp
        /// tests for that null.
        /// </summary>
        public List<int[]> GetMovesOfPieceWithXY(Board board, int posX, int posY)
        {
            var piece = board.GetPiece(posX, posY);
            if (piece == null)
                return null;
            return GetMovesOfPiece(board, piece);

        }

        /// <summary>
        /// Differs from CheckBoss only in skipping the last-moved piece while its cell is face
        /// down: true when the side to move has no king or an opposing piece can reach it.
        /// </summary>
        public bool InCheck()
        {
            int turn = GetTurn();
            var bossId = GetPieceIdBoss(turn);
            var bossPiece = board.GetPieceBossFromPieceId(bossId);
            if (bossPiece == null)
                return true;

            int bossPosX = bossPiece.GetPosX(), bossPosY = bossPiece.GetPosY();

            var currentPiece = this.GetCurrentPiece();
            for (int i = 0; i < board.cells.Count(); ++i) {
                for (int j = 0; j < board.cells[i].Count(); ++j) {
                    var piece = board.cells[i][j];
                    if (piece == null || piece.GetPieceColor() == turn) {
                        continue;
                    }
                    // The piece that just moved face down has no known moves until it is revealed.
                    if (piece == currentPiece && board.isInvisiblePiece(currentPiece.GetPosX(), currentPiece.GetPosY())) {
                        continue;
                    }
                    var moves = GetMovesOfPiece(board, piece);
                    foreach (var pos in moves)
                    {
                        if (pos[0] == bossPosX && pos[1] == bossPosY)
                        {
                            return true;
                        }
                    }

                }
            }
            return false;

        }

        /// <summary>
        /// Updates the run of consecutive checks for the side to move and returns true when this
        /// move would be check number MAX_CHECK + 1. Example: with MAX_CHECK = 5, the sixth check
        /// in a row returns true. It must be called once per move attempt, because a call that
        /// allows the move changes the counters; one that refuses it leaves them unchanged.
        /// </summary>
        public bool CheckOpBoss(Piece piece)
        {
            // The side to move picks which counters change, so the caller must not have flipped
            // the turn yet.
            int currentTurn = GetTurn();
            var oppositeBossId = GetPieceIdOpBoss(currentTurn);
            var	oppositeBossPiece = board.GetPieceBossFromPieceId(oppositeBossId);
            // With no opposing king or no piece, nothing is counted and the counters stay as they
            // are.
            if (oppositeBossPiece == null || piece == null) {
                return false;
            }

            bool haveCheckBossPiece = false;
            // Only this piece's own moves are examined, from its current square, so the caller
            // applies the move first.
            var moves = GetMovesOfPiece(board, piece);

            foreach (var pos in moves)
            {
                if (pos[0] == oppositeBossPiece.GetPosX() && pos[1] == oppositeBossPiece.GetPosY())
                {
                    haveCheckBossPiece = true;
                    break;
                }
            }

            // Example for red: three checking moves in a row give 1, 2, 3, and a move without
            // check resets the count to 0.
            if (currentTurn == PieceColor.RED)
            {
                if (haveCheckBossPiece) 
                {
                    if (this.redCheckPreviousTurn) {
                        this.nRedCheck++;
                    }
                    else {
                        this.nRedCheck = 1;
                    }
                    this.redCheckPreviousTurn = true;
                }
                else 
                {
                    this.redCheckPreviousTurn = false;
                    this.nRedCheck = 0;
                }
                if (nRedCheck == Controller.MAX_CHECK + 1)
                {
                    nRedCheck--;
                    return true;
                }

            }
            else
            {
                if (haveCheckBossPiece) 
                {
                    if (this.blackCheckPreviousTurn) {
                        this.nBlackCheck++;
                    }
                    else {
                        this.nBlackCheck = 1;
                    }
                    this.blackCheckPreviousTurn = true;
                }
                else 
                {
                    this.blackCheckPreviousTurn = false;
                    this.nBlackCheck = 0;
                }
                if (nBlackCheck == Controller.MAX_CHECK + 1)
                {
                    nBlackCheck--;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the side to move's king is attacked on the current board, and also when that
        /// king is missing. Every opposing piece is scanned with raw rule moves, including a
        /// face-down piece that InCheck would skip.
        /// </summary>
        public bool CheckBoss()
        {
            int turn = GetTurn();
            var bossId = GetPieceIdBoss(turn);
            var bossPiece = board.GetPieceBossFromPieceId(bossId);
            if (bossPiece == null)
                return true;

            int bossPosX = bossPiece.GetPosX(), bossPosY = bossPiece.GetPosY();
            // get all piece of op boss
            for (int i = 0; i < board.cells.Count(); ++i) {
                for (int j = 0; j < board.cells[i].Count(); ++j) {
                    var piece = board.cells[i][j];
                    if (piece == null || piece.GetPieceColor() == turn) {
                        continue;
                    }
                    var moves = GetMovesOfPiece(board, piece);
                    foreach (var pos in moves)
                    {
                        if (pos[0] == bossPosX && pos[1] == bossPosY)
                        {
                            return true;
                        }
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// True when the side to move has no king or no rule move that leaves its king unattacked.
        /// Each own piece's moves are tried on the board, and the first safe one ends the search
        /// with false.
        /// </summary>
        public bool CheckEndGame()
        {
            int turn = GetTurn();
            var bossId = GetPieceIdBoss(turn);
            var bossPiece = board.GetPieceBossFromPieceId(bossId);
            if (bossPiece == null)
                return true;

            for (int i = 0; i < board.cells.Count(); ++i) {
                for (int j = 0; j < board.cells[i].Count(); ++j) {
                    var piece = board.cells[i][j];
                    if (piece == null || piece.GetPieceColor() != turn) {
                        continue;
                    }

                    int prevX = piece.GetPosX();
                    int prevY = piece.GetPosY();

                    var hintMoves = rules.GetNextMove(board, piece, piece.GetPosX(), piece.GetPosY()).ToList();
                    for (int k = 0; k < hintMoves.Count(); k++)
                    {

                        var pos = hintMoves[k];
                        var opPiece = board.GetPiece(pos[0], pos[1]);
                        board.BoardAfterVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);
                        if (!CheckBoss()) {
                            // The board is restored before returning, so the early exit leaves no
                            // virtual move applied.
                            board.BoardBeforeVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);
                            return false;
                        }
                        board.BoardBeforeVirtualMove(piece, opPiece, prevX, prevY, pos[0], pos[1]);
                    }	


                }
            }

            return true;
        }
    }
}
