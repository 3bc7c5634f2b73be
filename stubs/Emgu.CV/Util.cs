// Stands in for Emgu CV's PointCollection: only the member klib calls.
using System.Drawing;
using Emgu.CV.Structure;

namespace Emgu.CV.Util
{
    public static class PointCollection
    {
        /// <summary>The segments between consecutive points, and last to first when closed.</summary>
        public static LineSegment2D[] PolyLine(Point[] points, bool closed)
        {
            int count = closed ? points.Length : points.Length - 1;
            LineSegment2D[] segments = new LineSegment2D[count];
            for (int i = 0; i < count; i++)
                segments[i] = new LineSegment2D(points[i], points[(i + 1) % points.Length]);
            return segments;
        }
    }
}
