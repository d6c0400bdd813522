/*
 * Lays out control-flow nodes on a square integer grid and routes the edges between them, in a
 * fixed sequence driven by Layout. Rows come first from __layout_y. Each path is then walked pair
 * by pair: nodes get columns to the right of whatever already fills their row, and each edge is
 * drawn straight or with one bend if the cells are free, otherwise it is queued. Loop-back edges
 * are always queued, and the queue is sorted by depth and routed with AStar over the same grid, so
 * every line drawn shapes later routes. Nodes still at column 0 are then placed beside a
 * neighbour.
 */
using Legal.AI.Algorithm;
using Legal.Compiler;
using System.Data;
using System.Drawing;

namespace Legal.Graph;

/// <summary>
/// 改良的A*算法(适用于拓扑连线的算法)。
/// </summary>
public class Philson_Xu
{
   /// <summary>
   /// Supplies the nodes, the rules (edges) and RuleOf, which maps a node pair to a rule index; a
   /// negative index is treated as no rule.
   /// </summary>
   private TupleGraph graph;

   /// <summary>
   /// 边界
   /// </summary>
   const int FOOTMARK = -1;

   /// <summary>
   /// 步进
   /// </summary>
   const int STEP = 2;

   /// <summary>
   /// Applied only in GetPoints, where grid columns are doubled on output; Y_SCALE is only handed
   /// to AddPath.
   /// </summary>
   const int X_SCALE = 2;

   const int Y_SCALE = 1;

   /// <summary>
   /// Twice the node count; it is both the start column and half the grid's width, so node 0 sits
   /// in the middle column with room on both sides.
   /// </summary>
   private int M;

   // 开始坐标
   private int X0, Y0;

   /// <summary>
   /// Token 坐标记录
   /// </summary>
   private List<List<int>> adjacency { get; set; }

   /// <summary>
   /// 倒序找节点
   /// </summary>
   private List<int[]> reverse { get; set; }

   /// <summary>
   /// 影响节点布局的路径
   /// </summary>
   private List<List<int>> paths { get; set; }

   /// <summary>
   /// TOKEN 的 类型
   /// </summary>
   private List<TupleNodeType> types { get; set; }

   /// <summary>
   /// Indexed by a node's Token value, not by node index; see __layout_depth.
   /// </summary>
   private List<int> depth { get; set; }

   /// <summary>
   /// 格子，楼宇布局草图
   /// </summary>
   private int[,] grid;

   /// <summary>
   /// 处理完成的 NODE，提升效率使用
   /// </summary>
   private int[] visit;

   /// <summary>
   /// 处理完成的 Rule
   /// </summary>
   private int[] build;

   /// <summary>
   /// 对应 Token 的 位置
   /// </summary>
   private System.Drawing.Point[] locations;

   /// <summary>
   /// A* 算法控制变量
   /// </summary>
   private List<Tuple<int, int[]>> astar = new List<Tuple<int, int[]>>();

   /// <summary>
   /// Everything is read from the graph once here; Layout must run before GetPoints, since
   /// locations is only created in __layout_init.
   /// </summary>
   public Philson_Xu(TupleGraph g, List<int> d)
   {
      graph = g;
      adjacency = g.GetGraph(16, true);
      reverse = g.GetLoopLink();
      paths = g.GetPaths(adjacency);
      types = g.GetNodesType();
      depth = d;
   }

   private void __layout_init()
   {
      M = adjacency.Count * 2;
      X0 = M;
      Y0 = 0;
      // Cell values: 0 is free, FOOTMARK (-1) is crossed by a line, 1 is a node placed by
      // __layout_optmization, and node index plus 0x7fff is a node placed during the path walk;
      // any positive cell blocks lines. Example: 5 nodes give M = 10, a 21 by 21 grid, and node 0
      // at column 10, row 0.
      grid = new int[2 * M + 1, 2 * M + 1];
      // One flag per node and one per rule, so each node is placed once and each edge is routed at
      // most once.
      visit = new int[adjacency.Count];
      build = new int[graph.Rules.Count];
      locations = new System.Drawing.Point[adjacency.Count];
   }

   /// <summary>
   /// 安排 Y 坐标轴位置
   /// </summary>
   /// <returns></returns>
   private int[] __layout_y()
   {
      int _length = adjacency.Count;

      int[] _array = new int[_length];
      for (int i = 0; i < _length; i++)
      {
         _array[i] = i == 0 ? 0 : FOOTMARK;
      }

      // 参照 paths 的指示 顺位放置节点
      for (int i = 0; i < paths.Count; i++)
      {
         // One pass over each path pushes every next node to at least one row below the current
         // one and never lowers a row already set; paths are not revisited, so a later path can
         // raise a node without re-raising its followers in earlier paths.
         for (int j = 0; j < paths[i].Count - 1; j++)
         {
            if (_array[paths[i][j + 1]] <= _array[paths[i][j]])
            {
               _array[paths[i][j + 1]] = _array[paths[i][j]] + 1;
            }
         }
      }

      // 处理分支
      // 将每个IF指令后方跟随的IFJUMP指令插入IF节点的左/右边，并指定相关关系。
      for (int i = 0; i < _length; i++)
      {
         List<int> list = adjacency[i];
         // BRANCH successors of IF, SWITCH and TRY nodes are set to exactly one row below,
         // overriding, up or down, the row the path pass gave them.
         if (types[i] == TupleNodeType.IF || types[i] == TupleNodeType.SWITCH || types[i] == TupleNodeType.TRY)
         {
            for (int k = 0; k < list.Count; k++)
            {
               if (types[list[k]] == TupleNodeType.BRANCH)
               {
                  _array[list[k]] = _array[i] + 1;
               }
            }
         }
      }


      // 移除空行
      int[] levels = new int[_length];
      for (int i = 0; i < _length; i++)
      {
         // 将 levels 对应 位置置为 1
         if (_array[i] >= 0)
         {
            // Marks each used row; row numbers serve as indexes here, so they are assumed to stay
            // below the node count.
            levels[_array[i]] = 1;
         }
      }

      int offset = 0;

      int[] levels_changes = new int[_length];

      // Maps each used row to its compact rank, with unused rows set to -1; offset ends up as the
      // number of used rows.
      for (int i = 0; i < _length; i++)
      {
         if (levels[i] > 0)
         {
            levels_changes[i] = offset++;
         }
         else
         {
            levels_changes[i] = -1;
         }
      }

      // 偏移移除空行
      for (int i = 0; i < _length; i++)
      {
         // Ranks are doubled so rows sit STEP apart with a free row between them for lines; nodes
         // never reached get offset, not doubled. Example: used rows 0, 1 and 3 become 0, 2 and 4,
         // and an unreached node gets row 3.
         if (_array[i] >= 0)
         {
            _array[i] = levels_changes[_array[i]] * 2;
         }
         else
         {
            _array[i] = offset;
         }
      }

      return _array;
   }

   private void __layout_begin_node(int ni, int x, int y)
   {
      // The first placement wins; later calls for a placed node do nothing, so a node shared by
      // several paths keeps its first position.
      if (visit[ni] != 0)
      {
         return;
      }

      locations[ni].X = x;
      locations[ni].Y = y;
      // Adding 0x7fff keeps the value positive even for node 0, so the cell reads as occupied to
      // __layout_free.
      grid[y, x] = ni + 0x7fff;

      visit[ni] = 1;
   }

   private void __layout_end_node(int ni, int x1, int y1, int x2, int y2)
   {
      if (visit[ni] != 0)
      {
         return;
      }

      // A target lower than its source but further left is moved to the source's column. Example:
      // source (12, 2) and proposed target (10, 4) place the target at (12, 4), straight under its
      // source.
      if (y2 > y1)
      {
         if (x2 < x1)
         {
            // 该 Token 存在子节点，所以占用 上一个 token 的 子坐标系。

            x2 = x1;
         }
      }

      locations[ni].X = x2;
      locations[ni].Y = y2;
      grid[y2, x2] = ni + 0x7fff;

      visit[ni] = 1;
   }

   /// <summary>
   /// 对行数(y)开始查找，列从右边开始查找，判断数组(x)是否有位置，并返回该位置的值。这个值是后面起始节点所要偏移的位置
   /// </summary>
   /// <param name="ni">节点</param>
   /// <param name="y">行</param>
   /// <returns>left start postion x</returns>
   private int __layout_right_start(int ni, int y)
   {
      // A column above 0 means the node is already placed and keeps it; column 0 is read as not
      // placed.
      if (locations[ni].X > 0)
      {
         return locations[ni].X;
      }

      // Otherwise scans the row from the right edge for the rightmost non-zero cell, node or line,
      // and returns two columns past it; an empty row gives the centre column M. Example: a
      // rightmost used cell at column 12 gives 14.
      for (int x = grid.GetLength(1) - 1; x >= 0; x--)
      {
         if (grid[y, x] != 0)
         {
            return x + STEP;
         }
      }

      return M;
   }

   /// <summary>
   /// Checks one straight horizontal or vertical segment; diagonal or zero-length segments always
   /// return false. Cells after the start may hold lines (values up to 0) but not nodes; the start
   /// cell is not checked, and the end cell only when end_check is set, so a segment may end on its
   /// target node.
   /// </summary>
   private bool __layout_free(int x1, int y1, int x2, int y2, bool end_check)
   {
      int dx = x1 == x2 ? 0 : (x1 < x2 ? 1 : -1);
      int dy = y1 == y2 ? 0 : (y1 < y2 ? 1 : -1);

      if (dx == 0 && dy == 0)
      {
         return false;
      }

      if (dx != 0 && dy != 0)
      {
         return false;
      }

      System.Drawing.Point p = new Point(x1, y1);

      do
      {
         p.X += dx;
         p.Y += dy;

         if (p.X == x2 && p.Y == y2)
         {
            if (!end_check || grid[p.Y, p.X] <= 0)
            {
               return true;
            }

            return false;
         }
      } while (grid[p.Y, p.X] <= 0);

      return false;
   }

   /// <summary>
   /// Marks every free cell from start to end, both included, as FOOTMARK; node cells keep their
   /// value, and the walk stops at the grid edge. Diagonal and zero-length segments mark nothing.
   /// </summary>
   private void __layout_gone(int x1, int y1, int x2, int y2)
   {
      int dx = x1 == x2 ? 0 : (x1 < x2 ? 1 : -1);
      int dy = y1 == y2 ? 0 : (y1 < y2 ? 1 : -1);

      if (dx == 0 && dy == 0)
      {
         return;
      }

      if (dx != 0 && dy != 0)
      {
         return;
      }

      System.Drawing.Point p = new Point(x1, y1);

      if (grid[p.Y, p.X] == 0)
      {
         grid[p.Y, p.X] = FOOTMARK;
      }

      do
      {
         p.X += dx;
         p.Y += dy;

         if (p.X < 0 || p.X >= grid.GetLength(1))
         {
            break;
         }

         if (p.Y < 0 || p.Y >= grid.GetLength(0))
         {
            break;
         }

         if (grid[p.Y, p.X] == 0)
         {
            grid[p.Y, p.X] = FOOTMARK;
         }

         if (p.X == x2 && p.Y == y2)
         {
            break;
         }


      } while (true);
   }

   private void __layout_astar_path(int ni, int nj)
   {
      // Routes one edge through AStar over the current grid, unless no rule joins the pair or the
      // edge was already drawn.
      int index = graph.RuleOf(ni, nj);
      if (index < 0)
      {
         return;
      }

      if (build[index] == 1)
      {
         return;
      }

      TupleRule rx = graph.Rules[index];

      int x1 = locations[ni].X;
      int y1 = locations[ni].Y;
      int x2 = locations[nj].X;
      int y2 = locations[nj].Y;

      var l = AStar.Execute(grid,
          x1, y1,
          x2, y2, 0);

      if (l.Count > 0)
      {
         // The returned point list is reversed, stored on the rule, then marked in the grid pair
         // by pair with __layout_gone.
         l.Reverse();
         rx.AddPath(l, STEP, Y_SCALE);

         for (int i = 0; i < l.Count - 1; i++)
         {
            __layout_gone(l[i].X, l[i].Y, l[i + 1].X, l[i + 1].Y);
         }

      }
      else
      {
         // With no route, a GOTO edge becomes JUMP and any other becomes FAIL; build is set either
         // way, so the edge is never retried.
         if (rx.Direction == TupleRuleType.GOTO)
         {
            rx.Direction = TupleRuleType.JUMP;
         }
         else
         {
            rx.Direction = TupleRuleType.FAIL;
         }
      }

      build[index] = 1;
   }

   /// <summary>
   /// REVERSE edges take the depth of their target's token, all others the depth of their source's
   /// token; the result is the sort key in __layout_link_comparer.
   /// </summary>
   private int __layout_depth(TupleRule rx)
   {
      if (rx.Direction == TupleRuleType.REVERSE)
      {
         return depth[graph.Nodes[rx.To].Token];
      }

      return depth[graph.Nodes[rx.From].Token];
   }

   private void __layout_link(int ni, int nj)
   {
      int index = graph.RuleOf(ni, nj);
      if (index < 0)
      {
         return;
      }

      if (build[index] == 1)
      {
         return;
      }

      TupleRule rx = graph.Rules[index];

      int x1 = locations[ni].X;
      int y1 = locations[ni].Y;
      int x2 = locations[nj].X;
      int y2 = locations[nj].Y;

      // Only DEFAULT and TEMPLATE edges try a direct line; every other kind, and any that fails
      // here, goes to the astar queue.
      if (rx.Direction == TupleRuleType.DEFAULT || rx.Direction == TupleRuleType.TEMPLATE)
      {
         // Same row or same column: one straight segment, allowed to end on the target node.
         if (x1 == x2 || y1 == y2)
         {
            if (__layout_free(x1, y1, x2, y2, false))
            {
               __layout_gone(x1, y1, x2, y2);

               if (index >= 0)
               {
                  rx.AddPath(x1, y1, STEP, Y_SCALE);
                  rx.AddPath(x2, y2, STEP, Y_SCALE);
               }

               build[index] = 1;
               return;
            }
         }
         else
         {
            // Otherwise a three-segment line goes one row toward the target, which falls in the
            // free row left by __layout_y, across to the target's column, then straight to it; the
            // first two segments must end on free cells. Example: (10, 0) to (14, 4) gives ny = 1
            // and bends at (10, 1) and (14, 1).
            int ny = y1 < y2 ? 1 : -1;

            if (__layout_free(x1, y1, x1, y1 + ny, true) &&
               __layout_free(x1, y1 + ny, x2, y1 + ny, true) &&
               __layout_free(x2, y1 + ny, x2, y2, false))
            {
               __layout_gone(x1, y1, x1, y1 + ny);
               __layout_gone(x1, y1 + ny, x2, y1 + ny);
               __layout_gone(x2, y1 + ny, x2, y2);

               if (index >= 0)
               {
                  rx.AddPath(x1, y1, STEP, Y_SCALE);
                  rx.AddPath(x1, y1 + ny, STEP, Y_SCALE);
                  rx.AddPath(x2, y1 + ny, STEP, Y_SCALE);
                  rx.AddPath(x2, y2, STEP, Y_SCALE);
               }

               build[index] = 1;
               return;
            }
         }
      }

      // 状态判断在添加时已处理
      if (!astar.Exists(t => t.Item2[0] == ni && t.Item2[1] == nj))
      {
         astar.Add(Tuple.Create(__layout_depth(rx), new int[] { ni, nj }));
      }
   }

   /// <summary>
   /// Loop-back pairs from GetLoopLink are queued with no straight attempt, but only when a rule
   /// joins them.
   /// </summary>
   private void __layout_reverse_links()
   {
      for (int i = 0; i < reverse.Count; i++)
      {
         int ni = reverse[i][0];
         int nj = reverse[i][1];

         int index = graph.RuleOf(ni, nj);
         if (index >= 0)
         {
            TupleRule rx = graph.Rules[index];

            // 状态判断在添加时已处理
            if (!astar.Exists(t => t.Item2[0] == ni && t.Item2[1] == nj))
            {
               astar.Add(Tuple.Create(__layout_depth(rx), new int[] { ni, nj }));
            }
         }
      }
   }

   /// <summary>
   /// Deeper edges sort first; at equal depth, the shorter Manhattan distance between the end nodes
   /// sorts first. Example: depths 3 and 1 put the depth-3 edge first, and at equal depth distances
   /// 4 and 8 put the 4 first.
   /// </summary>
   private int __layout_link_comparer(Tuple<int, int[]> a, Tuple<int, int[]> b)
   {
      if (a.Item1 < b.Item1)
      {
         return 1;
      }

      if (a.Item1 > b.Item1)
      {
         return -1;
      }

      int ai = a.Item2[0];
      int aj = a.Item2[1];
      int adist = Math.Abs(locations[ai].X - locations[aj].X) + Math.Abs(locations[ai].Y - locations[aj].Y);
      
      int bi = b.Item2[0];
      int bj = b.Item2[1];
      int bdist = Math.Abs(locations[bi].X - locations[bj].X) + Math.Abs(locations[bi].Y - locations[bj].Y);
      
      if (adist > bdist)
      {
         return 1;
      }

      if (adist < bdist)
      {
         return -1;
      }

      return 0;
   }

   /// <summary>
   /// 这里用到了A*寻路算法
   /// </summary>
   private void __layout_buildalllinks()
   {
      if (astar.Count == 0)
      {
         return;
      }

      // Routes run in sorted order and each one marks the grid, so earlier edges get the freer
      // paths and later ones must go around them.
      astar.Sort(__layout_link_comparer);

      foreach (var l in astar)
      {
         __layout_astar_path(l.Item2[0], l.Item2[1]);
      }
   }

   /// <summary>
   /// 查找节点，确定节点位置，记录到 grid
   /// </summary>
   public void Layout()
   {
      // Order matters: rows must exist before placement, all straight links are tried before the
      // queue is routed, and optimization runs last so it sees every drawn line.
      __layout_init();

      var yarray = __layout_y();

      // Node 0 is fixed at the centre column of the top row before any path is walked.
      __layout_begin_node(0, X0, Y0);

      for (int i = 0; i < paths.Count; i++)
      {
         var chunk = paths[i];

         for (int j = 0; j < chunk.Count - 1; j++)
         {
            int node = chunk[j];

            // Column and row of the source, then of the target; placement does nothing for nodes
            // already placed, and link then tries to draw the edge between them at once.
            int x = __layout_right_start(node, yarray[node]);
            int y = yarray[node];

            __layout_begin_node(node, x, y);

            int end = chunk[j + 1];

            int x2 = __layout_right_start(end, yarray[end]);
            int y2 = yarray[end];

            __layout_end_node(end, x, y, x2, y2);

            __layout_link(node, end);
         }
      }

      __layout_reverse_links();

      __layout_buildalllinks();

      __layout_optmization();
   }

   /// <summary>
   /// Returns one point per node in node order, with columns multiplied by X_SCALE and rows
   /// unchanged; a node never placed comes out at (0, 0). Example: grid cell (10, 4) becomes (20,
   /// 4).
   /// </summary>
   public List<Point2D> GetPoints()
   {
      List<Point2D> _array = new List<Point2D>();

      for (int i = 0; i < locations.Length; i++)
      {
         _array.Add(new Point2D(locations[i].X * X_SCALE, locations[i].Y));
      }

      return _array;
   }


   /// <summary>
   /// 完善坐标
   /// </summary>
   private void __layout_optmization()
   {
      /// <summary>
      /// 是否最近坐标有倾空点
      /// </summary>
      /// <param name="ni"></param>
      /// <param name="nj"></param>
      /// <returns></returns>
      bool _near(int ni, int nj)
      {
         // Tries the eight cells STEP away around the placed neighbour nj and moves ni to the
         // first free one; a neighbour within STEP of any grid edge is skipped, so every probed
         // cell is in range.
         var t = locations[nj];

         if (t.X < STEP || t.Y < STEP)
         {
            return false;
         }

         if (t.X >= grid.GetLength(1) - STEP)
         {
            return false;
         }

         if (t.Y >= grid.GetLength(0) - STEP)
         {
            return false;
         }

         // If the neighbour has the higher index, cells below it are tried first (below,
         // below-left, below-right, then left, right, then the row above); otherwise the row above
         // comes first, in the mirrored order. Example: a neighbour at (12, 4) with (12, 6) free
         // puts the node at (12, 6).
         if (nj > ni)
         {
            // 在右下
            if (grid[t.Y + STEP, t.X] == 0)
            {
               locations[ni].X = t.X;
               locations[ni].Y = t.Y + STEP;
               return true;
            }

            if (grid[t.Y + STEP, t.X - STEP] == 0)
            {
               locations[ni].X = t.X - STEP;
               locations[ni].Y = t.Y + STEP;
               return true;
            }

            if (grid[t.Y + STEP, t.X + STEP] == 0)
            {
               locations[ni].X = t.X + STEP;
               locations[ni].Y = t.Y + STEP;
               return true;
            }

            if (grid[t.Y, t.X - STEP] == 0)
            {
               locations[ni].X = t.X - STEP;
               locations[ni].Y = t.Y;
               return true;
            }

            if (grid[t.Y, t.X + STEP] == 0)
            {
               locations[ni].X = t.X + STEP;
               locations[ni].Y = t.Y;
               return true;
            }

            if (grid[t.Y - STEP, t.X - STEP] == 0)
            {
               locations[ni].X = t.X - STEP;
               locations[ni].Y = t.Y - STEP;
               return true;
            }

            if (grid[t.Y - STEP, t.X] == 0)
            {
               locations[ni].X = t.X;
               locations[ni].Y = t.Y - STEP;
               return true;
            }

            if (grid[t.Y - STEP, t.X + STEP] == 0)
            {
               locations[ni].X = t.X + STEP;
               locations[ni].Y = t.Y - STEP;
               return true;
            }
         }
         else
         {
            if (grid[t.Y - STEP, t.X] == 0)
            {
               locations[ni].X = t.X;
               locations[ni].Y = t.Y - STEP;
               return true;
            }

            if (grid[t.Y - STEP, t.X - STEP] == 0)
            {
               locations[ni].X = t.X - STEP;
               locations[ni].Y = t.Y - STEP;
               return true;
            }

            if (grid[t.Y - STEP, t.X + STEP] == 0)
            {
               locations[ni].X = t.X + STEP;
               locations[ni].Y = t.Y - STEP;
               return true;
            }

            if (grid[t.Y, t.X - STEP] == 0)
            {
               locations[ni].X = t.X - STEP;
               locations[ni].Y = t.Y;
               return true;
            }

            if (grid[t.Y, t.X + STEP] == 0)
            {
               locations[ni].X = t.X + STEP;
               locations[ni].Y = t.Y;
               return true;
            }

            if (grid[t.Y + STEP, t.X] == 0)
            {
               locations[ni].X = t.X;
               locations[ni].Y = t.Y + STEP;
               return true;
            }

            if (grid[t.Y + STEP, t.X - STEP] == 0)
            {
               locations[ni].X = t.X - STEP;
               locations[ni].Y = t.Y + STEP;
               return true;
            }

            if (grid[t.Y + STEP, t.X + STEP] == 0)
            {
               locations[ni].X = t.X + STEP;
               locations[ni].Y = t.Y + STEP;
               return true;
            }
         }

         return false;
      }

      void _at(int x)
      {
         // Writes 1 so the new spot counts as occupied for later placements and for __layout_free.
         grid[locations[x].Y, locations[x].X] = 1;
      }

      for (int i = 0; i < locations.Length; i++)
      {
         // Only nodes left at column 0 are handled; each tries a placed successor first, then a
         // placed predecessor, found by scanning every adjacency list.
         if (locations[i].X == 0)
         {
            bool rtn = false;

            // 找下行
            for (int j = 0; j < adjacency[i].Count && !rtn; j++)
            {
               int k = adjacency[i][j];
               if (locations[k].X == 0)
               {
                  continue;
               }

               rtn = _near(i, k);

               if (rtn)
               {
                  _at(i);
                  break;
               }
            }

            if (rtn)
            {
               continue;
            }

            // 找上行
            for (int j = 0; j < adjacency.Count && !rtn; j++)
            {
               if (!adjacency[j].Contains(i))
               {
                  continue;
               }

               int k = j;

               if (locations[k].X == 0)
               {
                  continue;
               }

               rtn = _near(i, k);

               if (rtn)
               {
                  _at(i);
                  break;
               }
            }

            if (rtn)
            {
               continue;
            }

            // As a last resort, the placed node with the closest Token value gives a start cell,
            // counting only differences below the node count; the node then slides one column at a
            // time away from node 0's column until it finds a free cell or reaches the edge.
            // Example: with 10 nodes, token 40 and placed tokens 37 and 45 pick 37.
            int kstep = graph.Nodes[i].Token;
            int kdist = adjacency.Count;
            int kx = FOOTMARK;

            for (int j = 0; j< adjacency.Count; j++)
            {
               if (i == j)
               {
                  continue;
               }

               if (Math.Abs(graph.Nodes[j].Token - kstep) < kdist && locations[j].X != 0)
               {
                  kdist = Math.Abs(graph.Nodes[j].Token - kstep);
                  kx = j;
               }
            }

            // With no candidate, the node stays at column 0.
            if (kx >= 0)
            {
               locations[i].X = locations[kx].X;
               locations[i].Y = locations[kx].Y;
               while (grid[locations[i].Y, locations[i].X] != 0)
               {
                  locations[i].X += (locations[i].X > locations[0].X) ? 1 : -1;
                  if (locations[i].X < 0 || locations[i].X >= grid.GetLength(1))
                  {
                     // Off the edge, the node is kept in the edge column it reached.
                     locations[i].X = Math.Max(0, Math.Min(locations[i].X, grid.GetLength(1) - 1));
                     break;
                  }
               }
               _at(i);
            }
         }
      }

   }
}
