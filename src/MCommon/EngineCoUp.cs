/*
 * Text command front end to one game. DoCommand splits the command on spaces and dispatches on the
 * first word, using the Board and Controller made in the constructor; the Controller is handed
 * this engine for board updates. Squares travel as packed numbers, x * 10 + y. A move is checked
 * by the Controller against the rules, king safety and the check limit, then applied and reported
 * through callbackMove. GetState writes position text that LoadState feeds back into
 * Controller.Init, as "start" does with the default position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MChess;

namespace MCommon
{
	public class EngineCoUp: IEngine
	{
		/// <summary>
		/// Shared by the moves command and GetState. Each clears it first and returns a string
		/// copy, so earlier results stay intact.
		/// </summary>
		private StringBuilder builder = new StringBuilder();
		private Board board;
		private Controller controller;
		
		public Action<string> callback;
		public Action<int, int> callbackGameOver;
		public Action<int /*fromX*/, int /*fromY*/, int /*toX*/, int /*toY*/> callbackMove;

		public EngineCoUp()
		{
			this.controller = new Controller(this);
			this.board = new Board();
		}

		public Board GetBoard()
		{
			return this.board;
		}

		public Controller GetController()
		{
			return this.controller;
		}

		public void printBoard()
		{
		}

		public string DoCommand(string cmd)
		{
			var args = cmd.Split(' ');
			string commandType = args[0];
			switch(commandType)
			{
			case "start":
				{
					// Loading Controller.FEN also resets the turn, the counters and the last-moved
					// piece.
					this.board.Init();
					this.controller.Init(this.board, Controller.FEN);

					return "ok";
				}
				
			case "move":
				{
					if(args.Length != 3)
					{
						return CommandMessage.ERROR;
					}

					if (this.controller == null || this.board == null)
					{
						return CommandMessage.ERROR;
					}

					string currentXYStr = args[1];
					string newXYStr = args[2];

					int currentXY = int.Parse(currentXYStr);
					int newXY = int.Parse(newXYStr);

					// Example: "move 12 14" moves the piece at x 1, y 2 to x 1, y 4.
					int currentX = currentXY / 10, currentY = currentXY % 10;
					int newX = newXY / 10, newY = newXY % 10; 

					var piece = this.board.GetPiece(currentX, currentY);
					if(piece == null)
					{
						Logger.Log("move piece null");
						return CommandMessage.ERROR;
					}

					if (piece.GetPieceColor() != this.controller.GetTurn())
					{
						return CommandMessage.ERROR;
					}

					// The target must be one of the raw rule moves; king safety and the check
					// limit are tested below on a virtual move.
					var moves = this.controller.GetMovesOfPieceWithXY(this.board, currentX, currentY);
					if(moves != null) 
					{
						foreach(var pos in moves)
						{
							if(pos[0] == newX && pos[1] == newY) {
								if (piece == null) {
									return CommandMessage.ERROR;
								}
								var newPiece = board.GetPiece(newX, newY);
								var newPosX = newX;
								var newPosY = newY;
								// Applied virtually so CheckBoss and CheckOpBoss see the board
								// after the move; every exit path undoes it.
								this.board.BoardAfterVirtualMove(piece, newPiece, currentX, currentY, newPosX, newPosY);

								bool isCheckMyBoss = this.controller.CheckBoss();
								if (isCheckMyBoss) {
									this.board.BoardBeforeVirtualMove(piece, newPiece, currentX, currentY, newPosX, newPosY);
									
									return CommandMessage.ERROR;
								}
								// The streak counters are updated here; a refused sixth check leaves
								// the streak at five.
								bool tooManyChecks = this.controller.CheckOpBoss(piece);
								if (tooManyChecks) {
									this.board.BoardBeforeVirtualMove(piece, newPiece, currentX, currentY, newPosX, newPosY);
									return CommandMessage.ERROR;
								}
								
								// Undone before the real move, because MoveChessWithXY looks the
								// piece up at its original square.
								this.board.BoardBeforeVirtualMove(piece, newPiece, currentX, currentY, newPosX, newPosY);
								bool ret = this.controller.MoveChessWithXY(this.board, currentX, currentY, newX, newY);
								if (ret) {
									// The turn flips only after the real move, because CheckOpBoss
									// above needed the mover's color as the turn.
									this.controller.CalTurn();
									this.controller.IncreaseTurn();
									this.controller.SetCurrentPiece(piece);

									// Invoked without a null check, so SetCallbackMove must be
									// called before the first accepted move.
									this.callbackMove(currentX, currentY, newX, newY);
									return CommandMessage.OK;
								}

								break;
							}
						}

						return CommandMessage.ERROR;
					}
					
					return CommandMessage.ERROR;
				}
				
			case "turn":
			{
				if (this.controller.engineState == EngineState.END)
				{
					return CommandMessage.ERROR;
				}
				return this.controller.GetTurn().ToString();
			}
			
			case "winner":
			{
				if (this.controller.engineState == EngineState.END)
				{
					
					// The side left to move at the end is taken as the loser.
					int winner = this.controller.GetTurn() == PieceColor.RED ? PieceColor.BLACK : PieceColor.RED;
					return winner.ToString();
				}
				
				return CommandMessage.ERROR;
			}
				
			case "moves":
			{
				if(args.Length < 2)
				{
					return CommandMessage.ERROR;
				}
				
				if (this.controller == null || this.board == null)
				{
					return CommandMessage.ERROR;
				}

				string currentXYStr = args[1];
				int currentXY = int.Parse(currentXYStr);
				int currentX = currentXY / 10, currentY = currentXY % 10;

				var piece = this.board.GetPiece(currentX, currentY);
				if (piece == null)
				{
					return CommandMessage.NONE;
				}
				if (piece.GetPieceColor() != this.controller.GetTurn())
				{
					return CommandMessage.NONE;
				}
				
				// The reply lists each safe target as "[x,y]-", e.g. "[1,4]-[1,5]-"; no safe
				// target gives an empty string.
				var moves = this.controller.GetHintMovesOfPiece(this.board, currentX, currentY);
				if(moves != null) {
					StringBuilder stuff = this.builder;
					stuff.Length = 0;
					for (int i = 0; i < moves.Count; i++)
					{
						var pos = moves[i];

						stuff.Append('[');
						stuff.Append(pos[0]);
						stuff.Append(',');
						stuff.Append(pos[1]);
						stuff.Append(']');
						stuff.Append('-');
					}

					return stuff.ToString();

				}
				return CommandMessage.NONE;
			}
				
			case "eaten":
			{
				var str = new StringBuilder();
				var eatenPieces = this.board.GetEatenPieceIds();
				
				foreach(var id in eatenPieces)
				{
					str.Append(id);
				}

				return str.ToString();
			}

				
			case "print":
			{
				if (this.controller == null || this.board == null)
				{
					return "error";
				}

				return "ok";
			}
				
				
			case "state":
			{
				Logger.Log("sate:" + this.GetState());
				return string.Empty;
			}
	
			default:
			{
				return "error";
			}

			}
		}


		/// <summary>
		/// Same filtered moves as the moves command, as a list. It is empty for an empty cell or a
		/// piece not of the side to move.
		/// </summary>
		public List<int[]> GetPossibleMoves(int x, int y) {
			var moves = new List<int[]>();
			var piece = this.board.GetPiece(x, y);
			if (piece == null || piece.GetPieceColor() != this.controller.GetTurn())
			{
				return moves;
			}
			
			return this.controller.GetHintMovesOfPiece(this.board, x, y);
		}

		public void SetCallback(Action<string> cb)
		{
			this.callback = cb;
		}

		public void SetCallbackGameOver(Action<int, int> cb)
		{
			this.callbackGameOver = cb;
		}

		public void SetCallbackMove(Action<int, int, int, int> cb)
		{
			this.callbackMove = cb;
		}

		/// <summary>
		/// Writes each row from y 0 as piece ids and counts of empty cells, ends it with '/', then
		/// adds a space and the turn. A run of empties is written before the next piece or at the
		/// last column, so pieces at x 1 and x 7 on a 9-wide row give "1D5D1".
		/// </summary>
		public string GetState()
		{
			StringBuilder str = this.builder;
			str.Length = 0;
			
			for(int y = 0; y < Board.HEIGHT; y++)
			{
				int emptyCount = 0;
				for(int x = 0; x < Board.WIDTH; x++)
				{
					Piece piece = this.board.cells[x][y];
					if(piece == null)
					{
						emptyCount++;

						if(x == Board.WIDTH - 1)
						{
							str.Append(emptyCount);
							emptyCount = 0;
						}
					}
					else
					{
						if(emptyCount != 0)
						{
							str.Append(emptyCount);
							emptyCount = 0;
						}
						
						str.Append(piece.GetPieceId());
					}
					
				}

				str.Append("/");
			}

			str.Append(" " + this.controller.GetTurn());

			return str.ToString();
		}

		/// <summary>
		/// Resets board and controller from text such as GetState returns; the check counters and
		/// last-moved piece start fresh.
		/// </summary>
		public void LoadState(string state)
		{
			this.board.Init();
			this.controller.Init(this.board, state);
		}

	}
}
