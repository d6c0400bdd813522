/*
 * Routes a link across an occupancy grid with A* search. It moves only sideways and toward the
 * destination's row. Execute copies the grid into the static map, blocks its border and opens the
 * destination cell and, in one case, its row. It then expands the open cell with the lowest f = g
 * + Manhattan h until it takes the destination. AddToOpenList, IsReachable and FindMinFn work on
 * static fields that Execute resets on every call, so only one search is in progress at a time.
 * The result lists cells from the destination back to the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Legal.AI.Algorithm
{
    public static class AStar
    {
        /// <summary>
        /// Search record for one cell. gn counts steps taken from the source, hn is the Manhattan
        /// estimate to the destination and fn is their sum. The parent links form the path.
        /// </summary>
        public class ANode
        {
            public Point point { get; set; }
            public ANode? parent { get; set; }
            public int fn { get; set; }
            public int gn { get; set; }
            public int hn { get; set; }

        } // class ANode

        /// <summary>
        /// Bit flags combined into directionFreedom to enable each step direction. Execute never
        /// sets the diagonal ones.
        /// </summary>
        private const int ADIR_WEST = 1;
        private const int ADIR_EAST = 2;
        private const int ADIR_NORTH = 4;
        private const int ADIR_SOUTH = 8;
        private const int ADIR_NW = 16;
        private const int ADIR_NE = 32;
        private const int ADIR_SW = 64;
        private const int ADIR_SE = 128;

        /// <summary>
        /// Holds the destination, the cell value that counts as passable, the working grid, the
        /// frontier keyed by cell and the finished cells. Execute resets all of them.
        /// </summary>
        private static Point dest { get; set; }
        private static int reachableVal { get; set; }
        private static int[,] map { get; set; }
        private static Dictionary<Point, ANode> openList { get; set; }
        private static HashSet<Point> closedList { get; set; }
        /// <summary>
        /// 寻找两点之间的最短路
        /// </summary>
        public static List<Point> Execute(int[,] mtx, int srcX, int srcY, int destX, int destY, int reachable = 0)
        {
            // Rows are Y and columns are X, so cells are read as [Y, X]. Any non-zero input
            // becomes 1 and the outer frame is forced to 1, so with the default reachable of 0 the
            // border is never entered.
            int maxrow = mtx.GetLength(0);
            int maxcol = mtx.GetLength(1);
            map = new int[maxrow, maxcol];
            for (int row = 0; row < maxrow; row++)
            {
                for (int col = 0; col < maxcol; col++)
                {
                    map[row, col] = mtx[row, col] != 0 ? 1 : 0;
                    if (col == 0 || row == 0 || col == maxcol - 1 || row == maxrow - 1)
                        map[row, col] = 1;
                }
            }
            // The destination is opened even if the input marks it occupied.
            map[destY, destX] = 0;
            // Counts occupied input cells in the destination row, excluding the border columns.
            // When exactly one is found, the row is cleared from destX to the right when the
            // destination lies below the source, or from the left border up to destX otherwise.
            int blankLine = 0;
            for (int i = 1; i < maxcol - 1; i++)
                if (mtx[destY, i] > 0)
                    blankLine++;
            if (blankLine == 1)
            {
                if (destY > srcY)
                {
                    for (int k = destX; k < maxcol - 1; k++)
                        map[destY, k] = 0;
                }
                else
                {
                    for (int k = 1; k <= destX; k++)
                        map[destY, k] = 0;
                }
            }
            // Sideways moves are always allowed. South is added when the destination is lower and
            // north otherwise, so the path never moves vertically away from the destination's row.
            // When source and destination share a row, north is added.
            int directionFreedom = ADIR_WEST | ADIR_EAST;
            if (destY > srcY)
                directionFreedom = ADIR_WEST | ADIR_EAST | ADIR_SOUTH;
            else
                directionFreedom = ADIR_WEST | ADIR_EAST | ADIR_NORTH;

            openList = new Dictionary<Point, ANode>();
            closedList = new HashSet<Point>();
            dest = new Point(destX, destY);
            reachableVal = reachable;
            ANode node = new ANode();
            node.point = new Point(srcX, srcY);
            node.parent = null;
            node.gn = 0;
            // Example: source (2,1) to destination (5,4) gives hn = 3 + 3 = 6, and so fn = 6.
            node.hn = ManHattan(node.point, dest);
            node.fn = node.gn + node.hn;
            openList.Add(node.point, node); //将原点加入open列表
            while (openList.Count > 0)
            {
                // The goal test runs when a cell is taken from the frontier, not when it is added.
                ANode ps = FindMinFn(openList);
                Point p = ps.point;
                if (p.X == dest.X && p.Y == dest.Y)
                {
                    ANode rs = ps;
                    List<Point> pts = new List<Point>();
                    // Walks the parent links, so the list starts at the destination and ends at
                    // the source.
                    while (rs != null)
                    {
                        pts.Add(new Point(rs.point.X, rs.point.Y));
                        rs = rs.parent;
                    }
                    return pts;
                }
                // Closing the cell before expanding it stops its neighbours from adding it again.
                openList.Remove(ps.point);
                closedList.Add(ps.point);

                if ((directionFreedom & ADIR_WEST) != 0 && p.X > 0)
                    AddToOpenList(new Point(p.X - 1, p.Y), ps); //左

                if ((directionFreedom & ADIR_EAST) != 0 && p.X < maxcol - 1)
                    AddToOpenList(new Point(p.X + 1, p.Y), ps); //右

                if ((directionFreedom & ADIR_NORTH) != 0 && p.Y > 0)
                    AddToOpenList(new Point(p.X, p.Y - 1), ps); //上

                if ((directionFreedom & ADIR_SOUTH) != 0 && p.Y < maxrow - 1)
                    AddToOpenList(new Point(p.X, p.Y + 1), ps); //下

                if ((directionFreedom & ADIR_NW) != 0 && p.X > 0 && p.Y > 0)
                    AddToOpenList(new Point(p.X - 1, p.Y - 1), ps); //左上

                if ((directionFreedom & ADIR_NE) != 0 && p.X < maxcol && p.Y > 0)
                    AddToOpenList(new Point(p.X + 1, p.Y - 1), ps); //右上

                if ((directionFreedom & ADIR_SW) != 0 && p.X > 0 && p.Y < maxrow)
                    AddToOpenList(new Point(p.X - 1, p.Y + 1), ps); //左下

                if ((directionFreedom & ADIR_SE) != 0 && p.X < maxcol && p.Y < maxrow)
                    AddToOpenList(new Point(p.X + 1, p.Y + 1), ps); //右下
            }
            // An empty list means the frontier ran out without reaching the destination.
            return new List<Point>();
        }
        private static void AddToOpenList(Point point, ANode parent)
        {
            // A cell counts as passable only if its map value equals reachableVal exactly.
            if (!IsReachable(point))
                return;
            if (closedList.Contains(point))
                return;
            ANode node = new ANode();
            node.point = point;
            node.parent = parent;
            node.gn = parent.gn + 1;
            node.hn = ManHattan(point, dest);
            node.fn = node.gn + node.hn;

            // hn depends only on the cell, so a lower fn here means fewer steps taken. In that
            // case the cell is replaced with the new parent.
            if (openList.ContainsKey(node.point))
            {
                if (node.fn < openList[node.point].fn) //如果估价函数值比原来的小，就替代原来的值
                    openList[node.point] = node;
            }
            else
            {
                openList.Add(node.point, node);
            }
        }

        private static bool IsReachable(Point a)
        {
            return map[a.Y, a.X] == reachableVal;
        }
        /// <summary>
        /// 曼哈顿估算距离
        /// </summary>
        private static int ManHattan(Point a, Point b)
        {
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
        }

        /// <summary>
        /// Linear scan of the frontier. On a tie, the first entry in dictionary enumeration order
        /// wins. It returns null only for an empty frontier, and the Execute loop never passes one.
        /// </summary>
        private static ANode? FindMinFn(Dictionary<Point, ANode> list)
        {
            ANode? node = null;
            foreach (var item in list)
            {
                if (node == null)
                    node = item.Value;
                else
                {
                    if (item.Value.fn < node.fn)
                        node = item.Value;
                }
            }
            return node;
        }

        /// <summary>
        /// Writes the grid to filename as rows of 0 and 1 characters, one line per row, in UTF-8.
        /// </summary>
        private static void PrintGrid(int[,] grid, string filename = "map.txt")
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                for (int k = 0; k < grid.GetLength(1); k++)
                {
                    sb.Append(grid[i, k] != 0 ? "1" : "0");
                }
                sb.AppendLine("");
            }           
            System.IO.File.WriteAllText(filename, sb.ToString(), Encoding.UTF8);
        }        
    }
}
