/*
 * Two-dimensional vector maths in doubles, used for hit testing and link routing. LineEquation
 * turns two points into the coefficients of ax+by+c=0 plus a²+b², and DistanceToLine, FootPoint
 * and DistanceToCapsule reuse that array, so one computation serves several queries.
 * EdgeIntersection decides whether two segments cross strictly inside both, and
 * TupleNode.Intersection relies on it. Magnitudes below float.Epsilon are treated as zero
 * throughout.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Legal.Graph
{
    public partial class Point2D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point2D() { }
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }
        public Point2D(PointF p)
        {
            X = p.X;
            Y = p.Y;
        }
        /// <summary>
        /// A squared length under float.Epsilon reports exactly 0 instead of a square root.
        /// </summary>
        public double Length
        {
            get
            {
                double v = X * X + Y * Y;
                if (v < float.Epsilon)
                    return 0;
                else
                    return Math.Sqrt(v);
            }
        }
        public static Point2D operator + (Point2D a, in Point2D b)
        {
            return new Point2D(a.X + b.X,a.Y + b.Y);
        }
        public static Point2D operator - (Point2D a, in Point2D b)
        {
            return new Point2D(a.X - b.X,a.Y - b.Y);
        }
        /// <summary>
        /// Euclidean distance between two points; coincident points give 0.
        /// </summary>
        public static double Distance(Point2D p1, Point2D p2)
        {
            return (p1 - p2).Length;
        }
        public static Point2D operator * (Point2D a,double b)
        {
            return new Point2D(a.X * b,a.Y * b);
        }
        /// <summary>
        /// Multiplies by the reciprocal, so a b of 0 gives infinite or NaN components instead of an
        /// exception.
        /// </summary>
        public static Point2D operator / (Point2D a,double b)
        {
            b = 1.0 / b;
            return a * b;
        }
        /// <summary>
        /// Direction in radians, in the range [0, 2π), counted from the positive X axis toward
        /// positive Y. The quadrant is rebuilt from the atan of |Y|/|X|: for (-1,1), alpha is π/4
        /// and the result is 3π/4. The zero vector gives 0.
        /// </summary>
        public double Angle
        {
            get
            {
                double ax = Math.Abs(X);
                double ay = Math.Abs(Y);
                if (ax < float.Epsilon)
                {
                    if (ay < float.Epsilon)
                        return 0;
                    if (Y > 0)
                        return 0.5 * Math.PI;
                    else
                        return 1.5 * Math.PI;
                }
                if (ay < float.Epsilon)
                {
                    if (X > 0)
                        return 0;
                    else
                        return Math.PI;
                }
                double alpha = Math.Atan(ay/ax);
                if (X > 0 && Y > 0)
                    return alpha;
                if (X > 0 && Y < 0)
                    return 2.0 * Math.PI - alpha;
                if (X < 0 && Y > 0)
                    return  Math.PI - alpha;
                if (X<0&&Y < 0)
                    return  Math.PI + alpha;
                return 0;
            }
        }

        /// <summary>
        /// Example: (0,0) and (2,0) give a=0, b=2, c=0 and l=4, which is the line y=0 scaled by 2.
        /// l is the squared norm of (a,b) and is zero when the two points coincide.
        /// </summary>
        public static double[] LineEquation(Point2D p1, Point2D p2)
        {//ax+by+c=0
            double a = p1.Y - p2.Y;
            double b = p2.X - p1.X;
            double c = p1.X*p2.Y - p1.Y*p2.X;
            double l = a * a + b * b;
            return new double[]{a,b,c,l};
        }
        public static double DistanceToLine(Point2D p1, Point2D p2, Point2D p)
        {
            double[]coef=LineEquation(p1,p2);
            return DistanceToLine(coef, p);
        }
        /// <summary>
        /// Divides |ax+by+c| by the norm of (a,b). With the coefficients of (0,0),(2,0) and
        /// p=(1,3), the result is |6|/2 = 3. A degenerate line reports 0.
        /// </summary>
        public static double DistanceToLine(double [] coef,Point2D p)
        {
            double a = coef[0];
            double b = coef[1];
            double c = coef[2];
            double l = coef[3];
            if(l<float.Epsilon)
                return 0;
            return Math.Abs(a * p.X + b * p.Y + c) / Math.Sqrt(l);
        }

        //垂足点
        public static Point2D FootPoint(Point2D p1, Point2D p2, Point2D p)
        {
            double[] coef = LineEquation(p1, p2);
            return FootPoint(coef, p);
        }
        /// <summary>
        /// Projects p onto the line. With the same line and p=(1,3), the result is (1,0). A
        /// degenerate line returns p itself.
        /// </summary>
        public static Point2D FootPoint(double []coef,Point2D p)
        {
            double a = coef[0];
            double b = coef[1];
            double c = coef[2];
            double l = coef[3];
            if (l < float.Epsilon)
                return p;
            Point2D footPoint = new Point2D();
            footPoint.X=(b * b * p.X - a * b * p.Y - a * c) / l;
            footPoint.Y = (-a * b * p.X + a * a * p.Y - b * c) / l;
            return footPoint;
        }
        //to capsule 0-中点 1-起点 2-终点
        public static double DistanceToCapsule(Point2D p1,Point2D p2,Point2D p,out int r)
        {
            double[] coef = LineEquation(p1, p2);
            double d1 = Distance(p, p1);
            double d2 = Distance(p, p2);
            double d = DistanceToLine(coef, p);

            Point2D fp = FootPoint(coef, p);
            double dx = fp.X - p1.X;
            double dy = fp.Y - p1.Y;
            // When the foot point coincides with p1, the result is r=1 and the distance to p1.
            if (Math.Abs(dx) < float.Epsilon && Math.Abs(dy) < float.Epsilon)
            {
                r = 1;
                return d1;
            }
            r = 0;
            // fraction is how far along p1→p2 the foot point lies, read from X when dx is non-zero
            // and from Y otherwise. Strictly between 0 and 1 it returns the perpendicular distance
            // with r=0; otherwise it returns the nearer endpoint's distance with r of 1 or 2.
            double fraction = Math.Abs(dx)>float.Epsilon?dx / (p2.X - p1.X):dy/(p2.Y-p1.Y);
            if (fraction > 0 && fraction < 1)
                return d;
            
            r = d1 < d2 ? 1 : 2;
            return Math.Min(d1, d2);
        }
        public static bool EdgeIntersection(Point2D p1,Point2D p2,Point2D q1, Point2D q2, out Point2D xp, out double []tt,double epsilon=0.01)
        {
            xp=new Point2D();
            tt = new double[2] { -1, -1 };
            // Rejects early when the bounding boxes do not overlap, which leaves tt at -1,-1.
            if (Math.Max(p1.X, p2.X) < Math.Min(q1.X, q2.X))
                return false;
            if (Math.Min(p1.X, p2.X) > Math.Max(q1.X, q2.X))
                return false;
            if (Math.Max(q1.X, q2.X) < Math.Min(p1.X, p2.X))
                return false;
            if (Math.Min(q1.X, q2.X) > Math.Max(p1.X, p2.X))
                return false;
            if (Math.Max(p1.Y, p2.Y) < Math.Min(q1.Y, q2.Y))
                return false;
            if (Math.Min(p1.Y, p2.Y) > Math.Max(q1.Y, q2.Y))
                return false;
            if (Math.Max(q1.Y, q2.Y) < Math.Min(p1.Y, p2.Y))
                return false;
            if (Math.Min(q1.Y, q2.Y) > Math.Max(p1.Y, p2.Y))
                return false;
            double p12a =  p2.Y - p1.Y;
            double p12b = -(p2.X - p1.X);
            double p12c = -p12a *p1.X - p12b * p1.Y;
            double q12a = q2.Y - q1.Y;
            double q12b = -(q2.X - q1.X);
            double q12c = -q12a * q1.X - q12b * q1.Y;
            // D is zero for parallel or collinear segments, and these count as not crossing.
            double D = p12a * q12b - q12a * p12b;
            if (Math.Abs(D) < float.Epsilon)
                return false;
            double rD = 1/D;
            // Cramer's rule applied to both line equations. Example: p from (0,0) to (2,2) and q
            // from (0,2) to (2,0) give q12c=4, D=-8 and xp=(1,1).
            xp.X =(p12b * q12c - q12b * p12c)*rD;
            xp.Y = (q12a * p12c - p12a * q12c) * rD;
            double t,q;
            // t and q are xp's fractions along each segment, taken from X unless that segment's X
            // extent is near zero. The example gives 0.5 for both.
            if (Math.Abs(p2.X - p1.X)>float.Epsilon)
                t = (xp.X - p1.X) / (p2.X - p1.X);
            else
                t = (xp.Y - p1.Y) / (p2.Y - p1.Y);
            if (Math.Abs(q2.X - q1.X) > float.Epsilon)
                q = (xp.X - q1.X) / (q2.X - q1.X);
            else
                q= (xp.Y - q1.Y) / (q2.Y - q1.Y);
            tt[0] = t; tt[1] = q;
            // Both fractions must lie strictly between epsilon and 1-epsilon, so crossings at or
            // near an endpoint return false while tt still holds the fractions.
            if (t>epsilon&&t< 1 - epsilon
                && q>epsilon&&q< 1 - epsilon)
                return true;
            return false;
        }
    }
}
