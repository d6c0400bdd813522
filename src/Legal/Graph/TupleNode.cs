/*
 * Holds one graph node's data and its clickable outline. Each AddHot method stores the bounding
 * box in HotBox and rebuilds HotPoints as a closed polyline whose last point repeats the first, so
 * each pair of neighbours is one outline edge. Intersection walks those edges with
 * Point2D.EdgeIntersection to find where a segment, such as a link drawn toward the node, crosses
 * the outline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Legal.Graph
{
    public class TupleNode
    {
        public int Id { get; set; }=-1;

        public int Token { get; set; }

        public TupleNodeType Type { get; set; }

        public int Number { get; set; }=-1;

        public string Name { get; set; }="";

        public string Content { get; set; }="";

        public string Code { get; set; }="";

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Bounding box of the outline, set by every AddHot call along with HotPoints.
        /// </summary>
        public RectangleF HotBox { get; set; }

        public List<PointF> HotPoints { get; set; } = new List<PointF>();

        public TupleNode() { }

        public void AddHotRectangle(RectangleF rect)
        {
            HotBox = rect;
            HotPoints.Clear();
            HotPoints.Add(new PointF(rect.X, rect.Y));
            HotPoints.Add(new PointF(rect.X + rect.Width, rect.Y));
            HotPoints.Add(new PointF(rect.X + rect.Width, rect.Y + rect.Height));
            HotPoints.Add(new PointF(rect.X, rect.Y + rect.Height));
            HotPoints.Add(new PointF(rect.X, rect.Y));
        }
        /// <summary>
        /// Samples 19 points: i runs from 0 to 18 with a 20-degree step starting at 0.1 radians, so
        /// the last angle is 0.1 + 2π and lands on the first point, closing the ring. The centre
        /// comes from rect, but the radius is rad alone and does not depend on the size of rect.
        /// </summary>
        public void AddHotCircle(RectangleF rect,float rad)
        {
            HotBox = rect;
            HotPoints.Clear();
            PointF cp = new PointF(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
            int vertexNumber = 18;
            double sPi=0.1;
            double circleStep = 2 * Math.PI / vertexNumber;
            for(int i=0;i<= vertexNumber; i++)
            {
                float cx = cp.X + rad*(float)Math.Cos(sPi);
                float cy = cp.Y + rad*(float)Math.Sin(sPi);
                HotPoints.Add(new PointF(cx,cy));
                sPi += circleStep;
            }
        }
        public void AddHotEllipse(RectangleF rect, float radx,float rady)
        {
            HotBox = rect;
            HotPoints.Clear();
            PointF cp = new PointF(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
            int vertexNumber = 18;
            double sPi = 0.1;
            double circleStep = 2 * Math.PI / vertexNumber;
            for (int i = 0; i <= vertexNumber; i++)
            {
                float cx = cp.X + radx * (float)Math.Cos(sPi);
                float cy = cp.Y + rady * (float)Math.Sin(sPi);
                HotPoints.Add(new PointF(cx, cy));
                sPi += circleStep;
            }
        }
        /// <summary>
        /// poly must hold at least one point, because poly[0] is appended again to close the
        /// outline.
        /// </summary>
        public void AddHotPolygon(RectangleF rect,PointF[] poly)
        {
            HotBox = rect;
            HotPoints.Clear();
            for(int i = 0; i < poly.Length; i++)
            {
                HotPoints.Add(poly[i]);
            }
            HotPoints.Add(poly[0]);
        }

        /// <summary>
        /// Returns the first outline edge, in HotPoints order, that p1-p2 crosses. The 1e-08
        /// tolerance means a touch at either segment's end does not count. With fewer than two
        /// points or no crossing, pp is set to p1 and false is returned.
        /// </summary>
        public bool Intersection(PointF p1,PointF p2, out PointF pp)
        {
            for (int i = 0; i < HotPoints.Count - 1; i++)
            {
                Point2D xp;
                double[] tt;
                bool ret = Point2D.EdgeIntersection(
                    new Point2D(HotPoints[i]),
                    new Point2D(HotPoints[i + 1]),
                    new Point2D(p1), new Point2D(p2), 
                    out xp,out tt, 1e-08);
                if(ret)
                {
                    pp = new PointF((float)xp.X,(float)xp.Y);
                    return true;
                }
            }
            pp = p1;
            return false;
        }
    }
}
