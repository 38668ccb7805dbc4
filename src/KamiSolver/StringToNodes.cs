/*
 * Turns a string of digit characters into a 16 by 10 grid of colors and groups the cells into
 * regions. A region is a set of same-colored cells joined through up, down, left or right steps.
 * Each region gets its own Node. Nodes are then linked wherever cells of two regions touch.
 * MakeArrays must run first: it fills CellFills and ColorList, which MakeNodes and MakeNeighbours
 * both read.
 */
using System.Collections.Generic;

namespace KamiSolver
{

    public class StringToNodes
    {
        private string StartingString;
        /// <summary>
        /// CellColors[x][y] holds the digit value of cell (x, y), indexed by column and then by
        /// row.
        /// </summary>
        private int[][] CellColors;
        /// <summary>
        /// CellFills[x][y] holds the 1-based region number of a cell, where 0 means the cell has
        /// not been filled yet.
        /// </summary>
        private int[][] CellFills;
        /// <summary>
        /// ColorList[k] is the color of region k+1 minus one. Its count is also the number of
        /// regions found so far.
        /// </summary>
        private List<int> ColorList;
        private Node[] Nodes;

        int Width = 16;
        int Height = 10;
        public StringToNodes()
        {
        }

        /// <summary>
        /// The steps must run in this order: MakeNodes sizes the Nodes array from ColorList, and
        /// MakeNeighbours looks up nodes through CellFills.
        /// </summary>
        public PuzzleNodes MakeNodes(string s)
        {
            StartingString = s;

            MakeArrays();
            MakeNodes();
            MakeNeighbours();

            return null;
        }

        void MakeArrays()
        {
            char[] arr = StartingString.ToCharArray();

            CellColors = new int[Width][];
            CellFills = new int[Width][];
            string boardOut = string.Empty;

            for (int i = 0; i < Width; i++)
            {
                int[] CellColours = new int[Height];
                for (int j = 0; j < Height; j++)
                {
                    // The string is read row by row, so cell (x, y) is character y*Width + x.
                    // Subtracting 48 turns '0'-'9' into 0-9; for example, '3' at index 17 becomes
                    // CellColors[1][1] = 3.
                    CellColours[j] = arr[j * Width + i]-48;
                    boardOut += CellColours[j];
                }
                boardOut += "_";
                CellColors[i] = CellColours;
                // A new int array starts at all zeros, which marks every cell as unfilled for the
                // scan below.
                int[] CellFill = new int[Height];
                CellFills[i] = CellFill;
            }

            ColorList = new List<int>();

            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    if (CellFills[x][y] == 0)
                    {
                        int col = CellColors[x][y];
                        // The color is added before the fill, so ColorList.Count is the new
                        // region's 1-based number, and FloodFill writes that number into every
                        // cell it reaches.
                        ColorList.Add(col - 1);
                        FloodFill(x, y, col);
                    }
                }
            }
        }

        void MakeNodes()
        {
            int Area = ColorList.Count;

            Nodes = new Node[Area];
            for (int i = 0; i < Area; i++)
            {
                // Node i stands for region i+1 and takes that region's stored color.
                Nodes[i] = new Node(i, ColorList[i], new TileLocation());
            }
        }

        void MakeNeighbours()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // Region numbers start at 1, so subtracting 1 gives the index into Nodes.
                    Node CurrentNode = Nodes[CellFills[x][y] - 1];

                    // Each in-bounds neighbour is passed to AddNeighbour, even when the adjacent
                    // cell lies in the same region.
                    if (x > 0)
                    {
                        CurrentNode.AddNeighbour(Nodes[CellFills[x - 1][y] - 1]);
                    }
                    if (x < Width - 1)
                    {
                        CurrentNode.AddNeighbour(Nodes[CellFills[x + 1][y] - 1]);
                    }
                    if (y > 0)
                    {
                        CurrentNode.AddNeighbour(Nodes[CellFills[x][y - 1] - 1]);
                    }
                    if (y < Height - 1)
                    {
                        CurrentNode.AddNeighbour(Nodes[CellFills[x][y + 1] - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// This is a recursive four-way fill. It stops at cells that already have a number or a
        /// different color, so each cell is numbered once. The recursion can go as deep as the
        /// region is large, at most 160 cells on this grid.
        /// </summary>
        void FloodFill(int x, int y, int col)
        {
            if ((CellFills[x][y] == 0) && (CellColors[x][y] == col))
            {
                CellFills[x][y] = ColorList.Count;
                if (x > 0)
                {
                    FloodFill(x - 1, y, col);
                }
                if (x < Width - 1)
                {
                    FloodFill(x + 1, y, col);
                }
                if (y > 0)
                {
                    FloodFill(x, y - 1, col);
                }
                if (y < Height - 1)
                {
                    FloodFill(x, y + 1, col);
                }
            }
        }
    }
}
