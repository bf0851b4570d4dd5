/*
 * A board piece: an id string and a square packed as x * 10 + y. Its color comes from the id's
 * case: an id equal to its lowercase form is black, any other is red, and IsRed gives the same
 * answer as a bool.
 */
using UnityEngine;

namespace MCommon
{
	public class Piece{
		/// <summary>
		/// Packed square: 47 means x 4, y 7, so y must stay below 10 for the split to hold.
		/// </summary>
		private int posXY;
		private string pieceId;
		public Piece(string pieceId, int posXY)
		{
			this.pieceId = pieceId;
			this.posXY = posXY;
		}
		
		public string GetPieceId()
		{
			return pieceId;
		}
		
		public void SetPieceId(string pieceId)
		{
			this.pieceId = pieceId;
		}
		
		public int GetPieceColor()
		{
			if(pieceId.Equals(pieceId.ToLower()))
			{
				return PieceColor.BLACK;
			}
			
			return PieceColor.RED;
		}

		public bool IsRed()
		{
			if (pieceId.Equals(pieceId.ToLower())) {
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Keeps the packed form in step with the getters: SetPos(4, 7) stores 47.
		/// </summary>
		public void SetPos(int x, int y)
		{
			posXY = x * 10 + y;
		}
		
		public int GetPosX()
		{
			return posXY / 10;
		}
		
		public int GetPosY()
		{
			return posXY % 10;
		}

		public int[] GetPosXYArray()
		{
			return new int[]{GetPosX(), GetPosY()};
		}

		public void SetPosXY(int xy)
		{
			posXY = xy;
		}
		public int GetPosXY()
		{
			return posXY;
		}
		
		/// <summary>
		/// Groups ids into shared labels, with the upper and lower case of a letter alike. Each
		/// label covers two letters except the one for K, and an id in no group gives an empty
		/// string.
		/// </summary>
		public string GetPieceIdString() {
			string pieceIdStr = string.Empty;
			var pId = pieceId;
			if (pId == PieceId.P.ToString() || pId == PieceId.P.ToString().ToLower()
				|| pId == PieceId.M.ToString() || pId == PieceId.M.ToString().ToLower()
				) {
				pieceIdStr = "Tot";
			}
			else if (pId == PieceId.H.ToString() || pId == PieceId.H.ToString().ToLower()
				|| pId == PieceId.I.ToString() || pId == PieceId.I.ToString().ToLower()
				) {
				pieceIdStr = "Ma";
			}
			else if (pId == PieceId.C.ToString() || pId == PieceId.C.ToString().ToLower()
				|| pId == PieceId.D.ToString() || pId == PieceId.D.ToString().ToLower()
				) {
				pieceIdStr = "Phao";
			}
			else if (pId == PieceId.A.ToString() || pId == PieceId.A.ToString().ToLower()
				|| pId == PieceId.B.ToString() || pId == PieceId.B.ToString().ToLower()
				) {
				pieceIdStr = "Si";
			}
			else if (pId == PieceId.E.ToString() || pId == PieceId.E.ToString().ToLower()
				|| pId == PieceId.F.ToString() || pId == PieceId.F.ToString().ToLower()
				) {
				pieceIdStr = "Tuong";
			}
			else if (pId == PieceId.K.ToString() || pId == PieceId.K.ToString().ToLower()
				) {
				pieceIdStr = "Vua";
			}
			else if (pId == PieceId.R.ToString() || pId == PieceId.R.ToString().ToLower()
				|| pId == PieceId.Q.ToString() || pId == PieceId.Q.ToString().ToLower()
				) {
				pieceIdStr = "Xe";
			}


			return pieceIdStr;
		}
	}
}
