// Stand-in for the sudoku generator the board calls: a random full grid, then cells blanked while the solution stays unique.
using System;

namespace SudokuModel
{
    public class Sudoku
    {
        private readonly Random random = new Random();
        private readonly EntryPoint[] cells = new EntryPoint[81];
        // Solver state: digits row-major (0 = blank) and the digits used per row, column and box as bits 1..9.
        private readonly int[] grid = new int[81];
        private readonly int[] rows = new int[9], cols = new int[9], boxes = new int[9];
        private readonly int[] first = new int[81];
        private int found;
        private bool shuffle;

        /// <summary>Data[row, col], 0 = blank.</summary>
        public byte[,] Data { get; set; }

        public Sudoku()
        {
            Data = new byte[9, 9];
            for (int i = 0; i < 81; i++) cells[i] = new EntryPoint(i / 9, i % 9);
        }

        /// <summary>
        /// Replaces Data with a puzzle of `spots` givens and exactly one solution. Item1 counts the uniqueness
        /// tests made; Item2 is false when numberOfTries of them found no such puzzle.
        /// </summary>
        public Tuple<long, bool> Generate(int spots, int numberOfTries = 1000000)
        {
            long tries = 0;
            var puzzle = new byte[9, 9];
            while (tries < numberOfTries)
            {
                Array.Clear(puzzle, 0, 81);
                shuffle = true;
                Solve(puzzle, 1);
                shuffle = false;
                for (int i = 0; i < 81; i++) puzzle[i / 9, i % 9] = (byte)first[i];

                // Blank the cells in a random order, keeping each blank only while the solution stays unique.
                for (int i = 80; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    var t = cells[i]; cells[i] = cells[j]; cells[j] = t;
                }
                int givens = 81;
                for (int i = 0; i < 81 && givens > spots && tries < numberOfTries; i++)
                {
                    var e = cells[i];
                    byte v = puzzle[e.x, e.y];
                    puzzle[e.x, e.y] = 0;
                    tries++;
                    if (Solve(puzzle, 2) == 1) givens--;
                    else puzzle[e.x, e.y] = v;
                }
                if (givens == spots)
                {
                    Data = puzzle;
                    return Tuple.Create(tries, true);
                }
            }
            return Tuple.Create(tries, false);
        }

        /// <summary>True when the givens in Data break no rule and can be completed.</summary>
        public bool IsSudokuFeasible()
        {
            return Data != null && Data.GetLength(0) == 9 && Data.GetLength(1) == 9 && Solve(Data, 1) > 0;
        }

        // Counts the solutions of d up to limit (0 if its givens clash); the first one is kept in `first`.
        private int Solve(byte[,] d, int limit)
        {
            Array.Clear(rows, 0, 9); Array.Clear(cols, 0, 9); Array.Clear(boxes, 0, 9);
            for (int i = 0; i < 81; i++)
            {
                int v = d[i / 9, i % 9];
                grid[i] = v;
                if (v == 0) continue;
                int bit = 1 << v, b = i / 27 * 3 + i % 9 / 3;
                if (v > 9 || ((rows[i / 9] | cols[i % 9] | boxes[b]) & bit) != 0) return 0;
                rows[i / 9] |= bit; cols[i % 9] |= bit; boxes[b] |= bit;
            }
            found = 0;
            Search(limit);
            return found;
        }

        // Fills the blank with the fewest candidates first, backtracking.
        private void Search(int limit)
        {
            int best = -1, bestFree = 0, bestCount = 10;
            for (int i = 0; i < 81; i++)
            {
                if (grid[i] != 0) continue;
                int free = ~(rows[i / 9] | cols[i % 9] | boxes[i / 27 * 3 + i % 9 / 3]) & 0x3FE;
                int count = 0;
                for (int f = free; f != 0; f &= f - 1) count++;
                if (count < bestCount) { best = i; bestFree = free; bestCount = count; }
                if (count <= 1) break;
            }
            if (best < 0)
            {
                if (found++ == 0) Array.Copy(grid, first, 81);
                return;
            }
            int r = best / 9, c = best % 9, bx = best / 27 * 3 + c / 3;
            int start = shuffle ? random.Next(9) : 0;
            for (int k = 0; k < 9 && found < limit; k++)
            {
                int v = (start + k) % 9 + 1, bit = 1 << v;
                if ((bestFree & bit) == 0) continue;
                grid[best] = v; rows[r] |= bit; cols[c] |= bit; boxes[bx] |= bit;
                Search(limit);
                grid[best] = 0; rows[r] &= ~bit; cols[c] &= ~bit; boxes[bx] &= ~bit;
            }
        }
    }
}
