// Stand-in for the gomoku engine's computer player: alpha-beta over cells near stones, scored by five-cell windows.
using System;
using System.Collections.Generic;

namespace EldaFen
{
	public class OXBrain : OXPlayer
	{
		private const int N = OXTypes.MAX_BOARD_WIDTH, EMPTY = (int)OXPiece.EMPTY;
		private const int WIN = 1000000, MAX_PLY = 40, MAX_THINK_MS = 2000;
		// Worth of a window holding 0..5 stones of one player and none of the other.
		private static readonly int[] W = { 0, 1, 12, 150, 2000, 50000 };

		public bool noBlock; // OXGame.caroNoBlock: a five closed at both ends does not win

		private int size, moves;
		private readonly int[] cell = new int[N * N];     // OXPiece values, index x * N + y
		private readonly int[] near = new int[N * N];     // stones within two cells
		private readonly int[] history = new int[N * N];
		private int[][] win;                              // each window: its 5 cells, then the cells closing its ends (-1 = edge)
		private int[][] inside, touch;                    // per cell: windows it lies in; windows it lies in or closes
		private int[,] cnt;                               // stones of each player in each window
		private readonly int[] total = new int[2], fours = new int[2];
		private long deadline;
		private int nodes;
		private bool aborted;

		public override string name()
		{
			return "OXBrain";
		}

		// Flags (info_exact5, noBlock) must be set before start.
		public override void start(int size)
		{
			this.size = size;
			moves = total[0] = total[1] = fours[0] = fours[1] = 0;
			var wins = new List<int[]>();
			var ins = new List<int>[N * N];
			var all = new List<int>[N * N];
			for (int c = 0; c < N * N; c++) {
				cell[c] = EMPTY;
				near[c] = 0;
				ins[c] = new List<int>();
				all[c] = new List<int>();
			}
			for (int x = 0; x < size; x++)
				for (int y = 0; y < size; y++)
					for (int d = 0; d < 4; d++) {
						int dx = OXTypes.DX[d], dy = OXTypes.DY[d];
						if (!On(x + 4 * dx, y + 4 * dy)) continue;
						var w = new int[7];
						for (int i = 0; i < 5; i++) {
							w[i] = (x + i * dx) * N + y + i * dy;
							ins[w[i]].Add(wins.Count);
							all[w[i]].Add(wins.Count);
						}
						w[5] = On(x - dx, y - dy) ? (x - dx) * N + y - dy : -1;
						w[6] = On(x + 5 * dx, y + 5 * dy) ? (x + 5 * dx) * N + y + 5 * dy : -1;
						if (w[5] >= 0) all[w[5]].Add(wins.Count);
						if (w[6] >= 0) all[w[6]].Add(wins.Count);
						wins.Add(w);
					}
			win = wins.ToArray();
			cnt = new int[win.Length, 2];
			inside = new int[N * N][];
			touch = new int[N * N][];
			for (int c = 0; c < N * N; c++) {
				inside[c] = ins[c].ToArray();
				touch[c] = all[c].ToArray();
			}
		}

		public override void move(int x, int y)
		{
			Make(x * N + y, moves % 2 == 0 ? (int)OXPiece.X_Player : (int)OXPiece.O_Player);
		}

		public override void undo()
		{
			Unmake();
		}

		// Finds a move for the side to move (x = -1 when the board is full); time is in seconds.
		public override void yourTurn(out int x, out int y, int depth = 0, int time = 0)
		{
			x = y = -1;
			if (moves == 0) {
				x = y = size / 2;
				return;
			}
			if (time > 0) info_timeout_turn = time * 1000;
			deadline = getTime() + Math.Min(info_timeout_turn, MAX_THINK_MS);
			terminateAI = aborted = false;
			nodes = 0;
			int p = moves % 2 == 0 ? (int)OXPiece.X_Player : (int)OXPiece.O_Player;
			int[] mv = new int[N * N], key = new int[N * N];
			int forced;
			int n = Candidates(p, mv, key, out forced);
			if (n == 0) return;
			if (forced >= 0 || forced == -2) {
				// A five to make or to block is played without search.
				if (forced >= 0) mv[0] = forced;
				n = 1;
			} else {
				for (int i = 0; i < n; i++) key[i] -= random.Next(3); // a little variety between equal moves
				Array.Sort(key, mv, 0, n);
				n = Math.Min(n, 12);
			}
			int best = mv[0];
			int[] score = new int[n];
			for (int d = 1; d <= Math.Max(1, depth) && n > 1; d++) {
				int alpha = -2 * WIN;
				for (int i = 0; i < n && !aborted; i++) {
					Make(mv[i], p);
					score[i] = IsFive(mv[i], p) ? WIN : -Search(d - 1, -2 * WIN, -alpha, 1 - p, 1);
					Unmake();
					if (score[i] > alpha) alpha = score[i];
				}
				if (aborted) break;
				// The best of a finished pass is played; the next pass searches in this order.
				for (int i = 0; i < n; i++) key[i] = -score[i];
				Array.Sort(key, mv, 0, n);
				best = mv[0];
				if (alpha >= WIN - MAX_PLY || alpha <= -WIN + MAX_PLY) break;
			}
			x = best / N;
			y = best % N;
		}

		private int Search(int depth, int alpha, int beta, int p, int ply)
		{
			if (moves == size * size) return 0;
			if ((depth <= 0 && fours[0] == 0 && fours[1] == 0) || ply >= MAX_PLY) return Eval(p);
			if (++nodes % 512 == 0 && (getTime() > deadline || terminateAI)) aborted = true;
			if (aborted) return 0;
			int[] mv = new int[N * N], key = new int[N * N];
			int forced;
			int n = Candidates(p, mv, key, out forced);
			if (forced == -2) return WIN - ply;           // p makes five now
			if (forced == -3) return -(WIN - ply - 1);    // two fives to block
			if (forced >= 0) {
				// A forced block costs no depth, so threats are followed to the end.
				mv[0] = forced;
				n = 1;
			} else {
				if (depth <= 0) return Eval(p);
				Array.Sort(key, mv, 0, n);
				n = Math.Min(n, Math.Max(6, 12 - 2 * ply));
				depth--;
			}
			int best = -2 * WIN;
			for (int i = 0; i < n; i++) {
				Make(mv[i], p);
				int s = -Search(depth, -beta, -alpha, 1 - p, ply + 1);
				Unmake();
				if (aborted) return 0;
				if (s > best) best = s;
				if (s > alpha) alpha = s;
				if (alpha >= beta) break;
			}
			return best;
		}

		// Side to move first: its open lines are a tempo ahead of the opponent's.
		private int Eval(int p)
		{
			return total[p] * 3 / 2 - total[1 - p];
		}

		// Lists empty cells near stones, with key = -(own gain + gain denied to the opponent).
		// forced: -1 none, -2 p wins at once (mv[0]), -3 the opponent has two fives, else the cell that blocks a five.
		private int Candidates(int p, int[] mv, int[] key, out int forced)
		{
			int q = 1 - p, n = 0, blocks = 0;
			forced = -1;
			for (int c = 0; c < size * N; c++) {
				if (cell[c] != EMPTY || near[c] == 0 || c % N >= size) continue;
				int mine = 0, theirs = 0;
				bool four = false, theirFour = false;
				foreach (int w in inside[c]) {
					if (Live(w, p)) {
						mine += W[cnt[w, p] + 1] - W[cnt[w, p]];
						four |= cnt[w, p] == 4;
					}
					if (Live(w, q)) {
						theirs += W[cnt[w, q] + 1] - W[cnt[w, q]];
						theirFour |= cnt[w, q] == 4;
					}
				}
				if (four && IsFive(c, p)) {
					mv[0] = c;
					forced = -2;
					return 1;
				}
				if (theirFour && IsFive(c, q)) {
					blocks++;
					forced = c;
				}
				key[n] = -(mine + theirs);
				mv[n++] = c;
			}
			if (blocks > 1) forced = -3;
			return n;
		}

		// A window can still become p's five: no opponent stone, and the rules accept a five there.
		private bool Live(int w, int p)
		{
			if (cnt[w, 1 - p] > 0) return false;
			int a = win[w][5], b = win[w][6];
			if (info_exact5 != 0 && (a >= 0 && cell[a] == p || b >= 0 && cell[b] == p)) return false;
			return !noBlock || !Closed(a, p) || !Closed(b, p);
		}

		private bool Closed(int c, int p)
		{
			return c < 0 || cell[c] == 1 - p;
		}

		// OXGame.is5inRow's rule for a p stone at c (whether or not it is there yet).
		private bool IsFive(int c, int p)
		{
			int x = c / N, y = c % N;
			for (int d = 0; d < 4; d++) {
				int e1, e2;
				int len = 1 + Run(x, y, OXTypes.DX[d], OXTypes.DY[d], p, out e1) + Run(x, y, -OXTypes.DX[d], -OXTypes.DY[d], p, out e2);
				if ((info_exact5 != 0 ? len == 5 : len >= 5) && (!noBlock || e1 == EMPTY || e2 == EMPTY))
					return true;
			}
			return false;
		}

		// Counts p stones from (x, y) along (dx, dy); end = what lies after them (WRONG past the edge).
		private int Run(int x, int y, int dx, int dy, int p, out int end)
		{
			int k = 0;
			for (x += dx, y += dy; On(x, y) && cell[x * N + y] == p; x += dx, y += dy) k++;
			end = On(x, y) ? cell[x * N + y] : (int)OXPiece.WRONG;
			return k;
		}

		private bool On(int x, int y)
		{
			return x >= 0 && y >= 0 && x < size && y < size;
		}

		private void Make(int c, int p)
		{
			Score(c, -1);
			cell[c] = p;
			foreach (int w in inside[c]) cnt[w, p]++;
			Score(c, 1);
			Near(c, 1);
			history[moves++] = c;
		}

		private void Unmake()
		{
			int c = history[--moves], p = cell[c];
			Score(c, -1);
			cell[c] = EMPTY;
			foreach (int w in inside[c]) cnt[w, p]--;
			Score(c, 1);
			Near(c, -1);
		}

		// Removes (sign -1) or adds back (+1) the worth of every window whose value depends on cell c.
		private void Score(int c, int sign)
		{
			foreach (int w in touch[c])
				for (int p = 0; p < 2; p++) {
					if (cnt[w, p] == 0 || !Live(w, p)) continue;
					total[p] += sign * W[cnt[w, p]];
					if (cnt[w, p] == 4) fours[p] += sign;
				}
		}

		private void Near(int c, int sign)
		{
			int x = c / N, y = c % N;
			for (int i = -2; i <= 2; i++)
				for (int j = -2; j <= 2; j++)
					if (On(x + i, y + j)) near[(x + i) * N + y + j] += sign;
		}
	}
}
