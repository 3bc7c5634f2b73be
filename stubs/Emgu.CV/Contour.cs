// Stands in for Emgu CV's Contour<T> and MemStorage: only the members klib calls, measured by
// OpenCvSharp. T is System.Drawing.Point, the one kind of contour that klib uses.
using System;
using System.Drawing;
using OpenCvSharp;

namespace Emgu.CV
{
    public class Contour<T> where T : struct
    {
        readonly OpenCvSharp.Point[] points;

        internal Contour(OpenCvSharp.Point[] points)
        {
            this.points = points;
        }

        /// <summary>The next contour on the same level of the tree.</summary>
        public Contour<T> HNext { get; internal set; }

        /// <summary>The first child contour.</summary>
        public Contour<T> VNext { get; internal set; }

        public int Total { get { return points.Length; } }

        /// <summary>The length of the closed outline.</summary>
        public double Perimeter { get { return Cv2.ArcLength(points, true); } }

        public double Area { get { return Cv2.ContourArea(points); } }

        public Rectangle BoundingRectangle
        {
            get
            {
                Rect box = Cv2.BoundingRect(points);
                return new Rectangle(box.X, box.Y, box.Width, box.Height);
            }
        }

        /// <summary>Douglas-Peucker on the closed contour: a new contour, linked to no other.</summary>
        public Contour<T> ApproxPoly(double accuracy, MemStorage storage)
        {
            return new Contour<T>(Cv2.ApproxPolyDP(points, accuracy, true));
        }

        public T[] ToArray()
        {
            return (T[])(object)Array.ConvertAll(points, p => new System.Drawing.Point(p.X, p.Y));
        }
    }

    /// <summary>Here .NET holds the contours, so the storage has nothing to free.</summary>
    public class MemStorage : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
