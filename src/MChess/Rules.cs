/*
 * Computes candidate destination squares for a piece on a board. GetNextMove stores the board, the
 * piece's square and its color in fields, then dispatches on the piece's id letter to one rule
 * method, which reads those fields and fills the shared moves list with {x, y} arrays. Most rules
 * also drop a destination when BossOpBoss says it would leave the two boss pieces facing on an
 * open column. Every call returns the same list object, and the next call clears it, so callers
 * must copy it before asking again.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;
using UnityEngine ;
using MCommon ;

namespace MChess
{
	public class Rules
	{
		/// <summary>
		/// Eight L-shaped jumps; row i pairs with row i of mObstacle, the adjacent square that must
		/// be empty, e.g. jump {1,-2} is blocked by {0,-1}.
		/// </summary>
		private int[,] mTarget =
		{
			{ 1,  -2 },
			{ 2,  -1 },
			{ 2,   1 },
			{ 1,   2 },
			{ -1,  2 },
			{ -2,  1 },
			{ -2, -1 },
			{ -1, -2 }
		} ;

		private int[,] mObstacle =
		{
			{ 0,  -1 },
			{ 1,   0 },
			{ 1,   0 },
			{ 0,   1 },
			{ 0,   1 },
			{ -1,  0 },
			{ -1,  0 },
			{ 0,  -1 }
		} ;

		/// <summary>
		/// Step distances for the sliding scans, up to 9 squares vertically and, in xOffsets, 8
		/// horizontally; each scan usually stops earlier at the first occupied square.
		/// </summary>
		private int[] yOffsets =
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9
		} ;

		private int[] xOffsets =
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8
		} ;

		/// <summary>
		/// Two-square diagonal jumps, each blocked by the midpoint in the same row of xObstacle,
		/// which sRules also reuses as one-square diagonal steps.
		/// </summary>
		private int[,] xTarget =
		{
			{ -2, -2 },
			{ 2,  -2 },
			{ -2, 2 },
			{ 2,  2 }
		} ;

		private int[,] xObstacle =
		{
			{ -1, -1 },
			{ 1,  -1 },
			{ -1, 1 },
			{ 1,  1 }
		} ;
		
		private int[,] bTarget =
		{
			{ 0, 1 },
			{ 0, -1 },
			{ 1, 0 },
			{ -1, 0 }
		} ;
		
		/// <summary>
		/// RED's steps past y 4: forward toward +y, then the two sideways steps; zTargetD mirrors
		/// this toward -y for BLACK.
		/// </summary>
		private int[,] zTargetU =
		{
			{ 0, 1 },
			{ -1, 0},
			{ 1, 0 }
		} ;
		
		private int[,] zTargetD =
		{
			{ 0, -1 },
			{ 1, 0},
			{ -1, 0 }
		} ;
				
		/// <summary>
		/// Per-call state written by GetNextMove and read by every rule method and BossOpBoss; posX
		/// and posY stay the piece's origin square.
		/// </summary>
		private int posX ;
		private int posY ;
		private Board board ;
		private int player ;
		private List<int[]> moves = new List<int[]>();
        
        public Rules ()
        {
        }
		
		/// <summary>
		/// An id matched by no case returns null, not an empty list.
		/// </summary>
		public List<int[]> GetNextMove (Board board, Piece piece,int posX,int posY)
		{
			this.posX = posX ;
			this.posY = posY ;
			this.board = board;
			this.player = piece.GetPieceColor() ;
			switch (piece.GetPieceId())
			{
			case "R":
			case "r":
			case "Q":
			case "q":
				
				return jRules();

			case "H":
			case "h":
			case "I":
			case "i":

				return mRules();
									
			case "C":
			case "c":
			case "D":
			case "d":

				return pRules();
									
			case "E":
			case "e":
			case "F":
			case "f":
					
				return xRules();
			case "A":
			case "a":
			case "b":
			case "B":
					
				return sRules();
					
			case "K":
			case "k":
					
				return bRules();

			case "P":
			case "p":
			case "M":
			case "m":
				return zRules();
			}
				
					
			return null;
		}
		
		private List<int[]> mRules ()
		{
			moves.Clear ();

			// Length of a 2D array counts every element, so 8 rows of 2 give 16, halved to 8
			// jumps.
			for (int movePt = 0 ; movePt < mTarget.Length / 2 ; movePt++)
			{
				int[] target = { posX + mTarget[movePt, 0], posY + mTarget[movePt, 1] };
				int[] obs = { posX + mObstacle[movePt, 0], posY + mObstacle[movePt, 1] };
				
				// Off-board targets are skipped; the rest are added when the blocking square is
				// empty and the target is empty or opposing.
				if (!board.IsInsideXY (target))
				{
					continue;
				}
				
				if (board.IsEmptyXY(obs))
				{
				    if (board.IsEmptyXY(target))
				    {
						if (!BossOpBoss(target[0],target[1]))
						{
							moves.Add (target);
						}
					}
				    else if (board.GetPieceXY(target).GetPieceColor() != player)
					{
						if (!BossOpBoss(target[0],target[1]))
						{
							moves.Add (target);
						}
					}
				}
				
				
			}
			
			return moves;
		}
		
		/// <summary>
		/// Slides in four directions, adding empty squares until the first occupied one, which is
		/// added only if on the board and opposing; the scan stops there either way, but a square
		/// dropped by BossOpBoss does not end it.
		/// </summary>
		private List<int[]> jRules ()
		{
			moves.Clear();
						
			// Lên
			foreach (int yOffset in yOffsets)
			{
				int[] nextPos = new int[] { posX, posY + yOffset };
				if (board.IsEmptyXY(nextPos))
				{
					if (!BossOpBoss(nextPos[0],nextPos[1]))
					{
						moves.Add(nextPos);
					}
				}
			    else
				{
					// The IsInsideXY test ensures GetPieceXY is only asked about on-board squares.
					if (board.IsInsideXY(nextPos) && board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
						break;
					}
					else
					{
						break;
					}
				}
			}
			
			// Xuống
			foreach (int yOffset in yOffsets)
			{
				int[] nextPos = new int[] { posX, posY - yOffset };
				if (board.IsEmptyXY(nextPos))
				{
					if (!BossOpBoss(nextPos[0],nextPos[1]))
					{
						moves.Add(nextPos);
					}
				}
			    else
				{
					if (board.IsInsideXY(nextPos) && board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
						break;
					}
					else
					{
						break;
					}
				}
			}
			
			// Sang trái
			foreach (int xOffset in xOffsets)
			{
				int[] nextPos = new int[] { posX - xOffset, posY };
				if (board.IsEmptyXY(nextPos))
				{
					if (!BossOpBoss(nextPos[0],nextPos[1]))
					{
						moves.Add(nextPos);
					}
				}
			    else
				{
					if (board.IsInsideXY(nextPos) && board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
						break;
					}
					else
					{
						break;
					}
				}
			}
			
			// Sang phải
			foreach (int xOffset in xOffsets)
			{
				int[] nextPos = new int[] { posX + xOffset, posY };
				if (board.IsEmptyXY(nextPos))
				{
					if (!BossOpBoss(nextPos[0],nextPos[1]))
					{
						moves.Add(nextPos);
					}
				}
			    else
				{
					if (board.IsInsideXY(nextPos) && board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
						break;
					}
					else
					{
						break;
					}
				}
			}
			
			return moves;
		}
		
		/// <summary>
		/// Scans each direction in two phases: before the first piece, empty squares are moves;
		/// that piece is a screen and is skipped; after it, empty squares are skipped and the next
		/// piece ends the scan, added only if opposing. Example: from y 0 with a piece at y 3 and
		/// an opponent at y 5, the moves are y 1, y 2 and y 5.
		/// </summary>
		private List<int[]> pRules ()
		{
			moves.Clear();
			
			// One flag per direction, set once that direction's screen piece is passed.
			bool stop2 = false ;
			bool stop3 = false;
			bool stop4 = false ;
			bool stop5 = false ;
			
			// Lên
			foreach (int yOffset in yOffsets)
			{
				int[] nextPos = new int[] { posX, posY + yOffset };

				if (!board.IsInsideXY(nextPos))
				{
					break;
				}

				bool isEmptyNext = board.IsEmptyXY(nextPos);
				
				if (!stop2)
				{
					if (isEmptyNext)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					else
					{
						stop2 =  true;
						// continue, not break, so the scan goes on past the screen.
						continue;
					}
				}
			    else if (!isEmptyNext)
				{
					if (board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					break;
				}
			}
			
			// Xuống
			foreach (int yOffset in yOffsets)
			{
				int[] nextPos = new int[] { posX, posY - yOffset };
				if (!board.IsInsideXY(nextPos))
				{
					break;
				}

				bool isEmptyNext = board.IsEmptyXY(nextPos);
				
				if (!stop3)
				{
					if (isEmptyNext)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					else
					{
						stop3 =  true;
						continue;
					}
				}
				else if (!isEmptyNext)
				{
					if (board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					break;
				}
			}

			// Sang trái
			foreach (int xOffset in xOffsets)
			{
				int[] nextPos = new int[] { posX - xOffset, posY };
				if (!board.IsInsideXY(nextPos))
				{
					break;
				}

				bool isEmptyNext = board.IsEmptyXY(nextPos);
				
				if (!stop4)
				{
					if (isEmptyNext)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					else
					{
						stop4 =  true;
						continue;
					}
				}
			    else if (!isEmptyNext)
				{
					if (board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}

					break;
				}
			}
			
			// Sang phải
			foreach (int xOffset in xOffsets)
			{
				int[] nextPos = new int[] { posX + xOffset, posY };
				if (!board.IsInsideXY(nextPos))
				{
					break;
				}

				bool isEmptyNext = board.IsEmptyXY(nextPos);
				
				if (!stop5)
				{
					if (isEmptyNext)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					else
					{
						stop5 =  true;
						continue;
					}
				}
				else if (!isEmptyNext)
				{
					if (board.GetPieceXY(nextPos).GetPieceColor() != player)
					{
						if (!BossOpBoss(nextPos[0],nextPos[1]))
						{
							moves.Add(nextPos);
						}
					}
					break;
				}
			}

			return moves;
		}
		
		/// <summary>
		/// Kept when on the board, its midpoint empty and the target empty or opposing; e.g. from
		/// (4,0) the jump to (6,2) is blocked by a piece at (5,1).
		/// </summary>
		private List<int[]> xRules ()
		{
			moves.Clear ();

			for (int movePt = 0 ; movePt < xTarget.Length / 2 ; movePt++)
			{
				int[] target = { posX + xTarget[movePt, 0], posY + xTarget[movePt, 1] };
				int[] obs = { posX + xObstacle[movePt, 0], posY + xObstacle[movePt, 1] };
				
				
				if (!board.IsInsideXY (target))
				{
					continue;
				}
				
				if (board.IsEmptyXY(obs))
				{
				    if (board.IsEmptyXY(target))
				    {
						if (!BossOpBoss(target[0],target[1]))
						{
							moves.Add (target);
						}
					}
				    else if (board.GetPieceXY(target).GetPieceColor() != player)
					{
						if (!BossOpBoss(target[0],target[1]))
						{
							moves.Add (target);
						}
					}
				}
				
				
			}
			
			return moves;
		}
		
		private List<int[]> sRules ()
		{
			moves.Clear ();

			for (int movePt = 0 ; movePt < xObstacle.Length / 2 ; movePt++)
			{
				int[] target = { posX +  xObstacle[movePt, 0],posY + xObstacle[movePt, 1] };
				
				
				// && binds tighter than ||. The palace bounds (x 3-5, RED y 0-2, BLACK y 7-9)
				// therefore apply only when board.isInvisiblePiece(posX, posY) is true; otherwise
				// any on-board diagonal step qualifies.
				if ((!board.IsInsideXY (target)) ||
				    (target[0] < 3 || target[0] > 5 || target[1] > 2) && player == PieceColor.RED && board.isInvisiblePiece(posX,posY) ||
				    (target[0] < 3 || target[0] > 5 || target[1] < 7) && player == PieceColor.BLACK  && board.isInvisiblePiece(posX,posY)
				   )
				{
					continue;
				}

				if (board.IsEmptyXY(target) || board.GetPieceXY(target).GetPieceColor() != player)
				{
					if (!BossOpBoss(target[0],target[1]))
					{
						moves.Add (target);
					}
					
				}

			}
			
			return moves;
		}
		
		/// <summary>
		/// One orthogonal step confined to x 3-5 and y 0-2 for RED or y 7-9 for BLACK, with no
		/// isInvisiblePiece condition. Instead of BossOpBoss it checks the opposing boss directly:
		/// on that boss's column the target is added only when some piece lies strictly between
		/// them, so a target with no square between is never added.
		/// </summary>
		private List<int[]> bRules ()
		{
			moves.Clear ();

			for (int movePt = 0 ; movePt < bTarget.Length / 2 ; movePt++)
			{
				int[] target = { posX +  bTarget[movePt, 0],posY + bTarget[movePt, 1] };
				
				if ((!board.IsInsideXY (target)) || 
				    (target[1] > 2 || target[0] < 3 || target[0] > 5) && player == PieceColor.RED ||
				    (target[1] < 7 || target[0] < 3 || target[0] > 5) && player == PieceColor.BLACK
				   )
				{
					continue;
				}

				if (board.IsEmptyXY(target) || board.GetPieceXY(target).GetPieceColor() != player)
				{
					Piece redBoss = board.GetPieceBossFromPieceId(PieceId.K.ToString()) ;
					Piece blackBoss = board.GetPieceBossFromPieceId(PieceId.K.ToString().ToLower()) ;
					// boss is the opponent's square: black's for RED, red's for BLACK.
					int[] boss = player == PieceColor.RED ? 
								new int[] {blackBoss.GetPosX(),blackBoss.GetPosY()}: 
								new int[]{ redBoss.GetPosX(),redBoss.GetPosY()  };
					//  Neu 2 boss dang cung hang, thi kiem tra quan can
					if (target[0] == boss[0])
					{
						for (int i = Math.Min(target[1],boss[1])+1 ; i < Math.Max(target[1],boss[1]) ; i++)
						{
					
							if (board.GetPiece(target[0],i) != null)
							{
								moves.Add(target);
								break;
							}
						}
					}
					else
					{
						moves.Add(target);
					}
			
				}

			}
			
			return moves;
		}
		
		/// <summary>
		/// Returns true when the move from (posX, posY) must be dropped: when either boss is
		/// missing, or when both share a column, the destination leaves it, at least two squares
		/// separate them, and no piece besides the mover stands between. Example: bosses at (4,0)
		/// and (4,9), the only piece between at (4,5); moving to (3,5) returns true, moving to
		/// (4,6) returns false.
		/// </summary>
		private bool BossOpBoss(int newPosX, int newPosY)
        {

	        Piece redBoss = board.GetPieceBossFromPieceId(PieceId.K.ToString()) ;
	        Piece blackBoss = board.GetPieceBossFromPieceId(PieceId.K.ToString().ToLower()) ;
           	
            if (redBoss == null || blackBoss == null) { return true ; }
                	
            // kiem tra xem 2 Boss có đối diện nhau ko
            if (redBoss.GetPosX() == blackBoss.GetPosX())
            {
	            int posX1 = redBoss.GetPosX() ;
	            if (newPosX == posX1) { return false ; }
                int posY1 = redBoss.GetPosY();
                int posY2 = blackBoss.GetPosY();
	            
	            int min= Math.Min (posY1, posY2) +1 ;
	            int max = Math.Max(posY1, posY2) - 1;
	            if (min >= max) { return false ; }
	            
	            int dem = 0 ;

	            for (int i = min ; i <= max; i++)
	            {
		            if (board.GetPiece(posX1, i) != null)
		            {
			            // The mover's origin is not a blocker, since the mover leaves the column.
			            if (posX ==  posX1 && posY == i)
			            {
				            if (newPosX != posX) { dem = -1 ; }
			            }
                        else
                        {
                            // Another piece between keeps the column blocked, so the move is
                            // allowed.
                            return false;
                        }
		            }
	            }
	            
	            // dem is never above 0, so a completed scan always returns true.
	            if (dem <= 0)
	            {
		            return true ;
	            }
	            
	            return false ;
            }
            	
            
            return false;
        }
		
		/// <summary>
		/// RED at y 4 or below steps only toward +y; beyond that it may also step sideways. BLACK
		/// mirrors this, stepping only toward -y above y 4.
		/// </summary>
		private List<int[]> zRules ()
		{
			moves.Clear ();
							
			if (player == PieceColor.RED)
			{
				if (posY <= 4)
				{
					int[] target = { posX , posY + 1 };
					
					if (board.IsEmptyXY(target) || board.GetPieceXY(target).GetPieceColor() != player)
					{
						if (!BossOpBoss(target[0],target[1]))
						{
							moves.Add (target);
						}
					}
				}
				else
				{
					for (int movePt = 0 ; movePt < zTargetU.Length / 2 ; movePt++)
					{
						int[] target = { posX + zTargetU[movePt, 0], posY + zTargetU[movePt, 1] };
				
					
						if (!board.IsInsideXY (target))
						{
							continue;
						}

						if (board.IsEmptyXY(target) || board.GetPieceXY(target).GetPieceColor() != player)
						{
							if (!BossOpBoss(target[0],target[1]))
							{
								moves.Add (target);
							}
						}

					}
				}
				
			}
			
			if (player == PieceColor.BLACK)
			{
				if (posY > 4)
				{
					int[] target = { posX , posY - 1 };
					
					if (board.IsEmptyXY(target) || board.GetPieceXY(target).GetPieceColor() != player)
					{
						if (!BossOpBoss(target[0],target[1]))
						{
							moves.Add (target);
						}
					}
					
				}
				else
				{
					for (int movePt = 0 ; movePt < zTargetD.Length / 2 ; movePt++)
					{
						int[] target = { posX + zTargetD[movePt, 0], posY + zTargetD[movePt, 1] };
				
					
						if (!board.IsInsideXY (target))
						{
							continue;
						}

						if (board.IsEmptyXY(target) || board.GetPieceXY(target).GetPieceColor() != player)
						{
							if (!BossOpBoss(target[0],target[1]))
							{
								moves.Add (target);
							}
						}

					}
				}

			}

			return moves;
		}
	}
}
