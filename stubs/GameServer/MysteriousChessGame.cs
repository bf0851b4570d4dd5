// Stand-in game server: mysterious chess through the game's engine, MCommon.EngineCoUp, with the face-down pieces' identities that only the server knows.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using MCommon;

namespace GameServer
{
	/// <summary>
	/// The engine's board holds what everyone sees: a face-down letter (moving as the piece of its
	/// start square) until the piece first moves, then its identity. The identities are dealt at the
	/// start: each side's fifteen face-down pieces, in square order, get a Fisher-Yates shuffle
	/// (i from the last down, swapped with random.Next(i + 1)) of their xiangqi pieces, so a random
	/// that never swaps deals plain xiangqi. Moves are "move XY XY"; the state is EngineCoUp's.
	/// </summary>
	public class MysteriousChessGame : IGameEngine
	{
		private const string FACE_DOWN = "QIFBDM", REVEALED = "RHEACP";
		private readonly EngineCoUp engine = new EngineCoUp();
		private readonly bool hideCaptured;
		private readonly Dictionary<Piece, string> hidden = new Dictionary<Piece, string>();
		/// <summary>The captured pieces in order: the letter the board showed, and what they were.</summary>
		private readonly List<(string Shown, string Real)> eaten = new List<(string, string)>();
		/// <summary>"fxfytxty" of the last move; the identities its mover and the piece it took turned out to be (null: nothing new).</summary>
		private string lastMove = "", newId, capturedId;

		public GameEnd End { get; private set; }

		public MysteriousChessGame(bool hideCaptured, Random random)
		{
			this.hideCaptured = hideCaptured;
			engine.SetCallbackMove((fx, fy, tx, ty) => lastMove = "" + fx + fy + tx + ty);
			engine.DoCommand("start");
			foreach (bool red in new[] { true, false })
			{
				List<Piece> pieces = engine.GetBoard().pieces.FindAll(p => p.IsRed() == red && faceDown(p));
				List<string> ids = pieces.ConvertAll(p => REVEALED[FACE_DOWN.IndexOf(p.GetPieceId().ToUpperInvariant())].ToString());
				for (int i = ids.Count - 1; i > 0; i--)
				{
					int j = random.Next(i + 1);
					(ids[i], ids[j]) = (ids[j], ids[i]);
				}
				for (int i = 0; i < pieces.Count; i++) hidden[pieces[i]] = red ? ids[i] : ids[i].ToLowerInvariant();
			}
		}

		private static bool faceDown(Piece piece)
		{
			return FACE_DOWN.Contains(piece.GetPieceId().ToUpperInvariant());
		}

		/// <summary>A face-down piece that moves shows what it is, and so does a face-down piece it takes; the side left without a move loses.</summary>
		public bool Move(string command)
		{
			if (End != null || !Regex.IsMatch(command, "^move [0-8][0-9] [0-8][0-9]$")) return false;
			Board board = engine.GetBoard();
			Piece piece = board.GetPiece(command[5] - '0', command[6] - '0');
			Piece target = board.GetPiece(command[8] - '0', command[9] - '0');
			if (engine.DoCommand(command) != CommandMessage.OK) return false;
			if (hidden.Remove(piece, out newId)) board.UpdatePieceById(newId, piece.GetPosX(), piece.GetPosY());
			capturedId = null;
			if (target != null)
			{
				string shown = target.GetPieceId(), real;
				if (!hidden.Remove(target, out real)) real = shown;
				eaten.Add((shown, real));
				if (real != shown) capturedId = real;
			}
			if (engine.GetController().CheckEndGame()) End = new GameEnd(piece.IsRed() ? -1 : 1, GameOverReason.ByCheckMate);
			return true;
		}

		/// <summary>
		/// "N x y": the piece that moved to (x, y) is N; "C N x y": it took a face-down C (N is "-"
		/// when the mover was face up). With hidden captures only the mover learns C.
		/// </summary>
		public string Revealed(bool mover)
		{
			string captured = mover || !hideCaptured ? capturedId : null;
			if (captured == null && newId == null) return null;
			return captured + (newId ?? "-") + lastMove.Substring(2);
		}

		public string State
		{
			get { return engine.GetState(); }
		}

		/// <summary>
		/// "lmove": the last move as "fxfytxty". "eaten OPTION": the captured pieces' letters; with
		/// hidden captures, option 1 (the black player) sees what the red pieces were, 2 (red) the
		/// black ones, -1 (a viewer) none, and the others keep their face-down letter.
		/// </summary>
		public string Command(string command)
		{
			if (command == "lmove") return lastMove;
			if (!command.StartsWith("eaten")) return null;
			string option = command.Substring(5).Trim();
			var text = new StringBuilder();
			foreach (var (shown, real) in eaten)
			{
				bool red = char.IsUpper(real[0]);
				text.Append(!hideCaptured || option == "0" || option == "1" && red || option == "2" && !red ? real : shown);
			}
			return text.ToString();
		}
	}
}
