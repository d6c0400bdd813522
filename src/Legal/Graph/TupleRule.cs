/*
 * Describes one link between two nodes, identified by From and To, and its routed path in drawing
 * units.
 */
using System.Collections.Generic;
using System.Drawing;
using Legal.Compiler;

namespace Legal.Graph
{
    public class TupleRule
    {
        public int Id { get; set; }=-1;
        public int From { get; set; }=-1;
        public int To { get; set; }=-1;
        public int FromNumber { get; set; } = -1;
        public int ToNumber { get; set; } = -1;
        
        public TupleRuleType Direction { get; set; }=TupleRuleType.DEFAULT;

        public List<Point> Path { get; set; } = new List<Point>();
        public TupleRule() { }

        /// <summary>
        /// Turns a grid cell into a path point. By default x is doubled and y is kept, so cell
        /// (3,4) becomes (6,4).
        /// </summary>
        public void AddPath(int x, int y,int xscale=2,int yscale=1)
        {
            Path.Add(new Point(x*xscale, y*yscale));
        }
        public void AddPath(List<Point> trace,int xscale = 2, int yscale = 1)
        {
            for(int i = 0;i<trace.Count;i++)
                Path.Add(new Point(trace[i].X * xscale, trace[i].Y * yscale));
        }

        /// <summary>
        /// True for any negative Direction value and for JUMP and GOTO.
        /// </summary>
        public bool HighLight { get { return (int)Direction < 0 || Direction==TupleRuleType.JUMP
                    || Direction==TupleRuleType.GOTO; } }
    }
}
