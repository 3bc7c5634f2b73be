// Stands in for Emgu CV's colour and line structures: only the members klib calls.
using System;
using System.Drawing;

namespace Emgu.CV.Structure
{
    /// <summary>A pixel colour: its channel count and its channel values.</summary>
    public interface IColor
    {
        int Dimension { get; }

        double this[int channel] { get; set; }
    }

    public struct Gray : IColor
    {
        public Gray(double intensity)
            : this()
        {
            Intensity = intensity;
        }

        public double Intensity { get; set; }

        public int Dimension { get { return 1; } }

        public double this[int channel]
        {
            get { return Intensity; }
            set { Intensity = value; }
        }
    }

    /// <summary>Channel 0 is blue, 1 green, 2 red.</summary>
    public struct Bgr : IColor
    {
        public double Blue { get; set; }

        public double Green { get; set; }

        public double Red { get; set; }

        public int Dimension { get { return 3; } }

        public double this[int channel]
        {
            get { return channel == 0 ? Blue : channel == 1 ? Green : Red; }
            set
            {
                if (channel == 0) Blue = value;
                else if (channel == 1) Green = value;
                else Red = value;
            }
        }
    }

    public struct LineSegment2D
    {
        readonly Point p1;
        readonly Point p2;

        public LineSegment2D(Point p1, Point p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        /// <summary>The turn from this segment's direction to the other's, in degrees, in (-180, 180].</summary>
        public double GetExteriorAngleDegree(LineSegment2D other)
        {
            double x1 = p2.X - p1.X, y1 = p2.Y - p1.Y;
            double x2 = other.p2.X - other.p1.X, y2 = other.p2.Y - other.p1.Y;
            double angle = Math.Atan2(x1 * y2 - y1 * x2, x1 * x2 + y1 * y2) * 180 / Math.PI;
            return angle == -180 ? 180 : angle;
        }
    }
}
