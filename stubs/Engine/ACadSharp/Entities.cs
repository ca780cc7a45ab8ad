// Stand-in for ACadSharp's entity classes (ACadSharp.Entities): the drawing entities DwgReader reads from DXF text.
using System;
using System.Collections.Generic;
using ACadSharp.Tables;
using CSMath;

namespace ACadSharp.Entities
{
    public abstract class Entity
    {
        public ulong Handle { get; set; }
        public Layer Layer { get; set; }
        public Color Color { get; set; } = Color.ByLayer;
        public abstract string ObjectName { get; }
        public override string ToString() => $"{ObjectName}:{Handle:X}";
    }

    // An entity type the reader keeps but does not model (as ACadSharp does for unsupported types).
    public class UnknownEntity : Entity
    {
        private readonly string _name;
        public UnknownEntity(string name) { _name = name; }
        public override string ObjectName => _name;
    }

    public class Line : Entity
    {
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
        public override string ObjectName => "LINE";
    }

    public class Point : Entity
    {
        public XYZ Location { get; set; }
        public override string ObjectName => "POINT";
    }

    public class Circle : Entity
    {
        public XYZ Center { get; set; }
        public double Radius { get; set; }
        public override string ObjectName => "CIRCLE";
    }

    // Angles in radians, counter-clockwise from StartAngle to EndAngle.
    public class Arc : Circle
    {
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override string ObjectName => "ARC";
    }

    public class Ellipse : Entity
    {
        public XYZ Center { get; set; }
        public XYZ MajorAxisEndPoint { get; set; } // relative to the centre
        public double RadiusRatio { get; set; } = 1;
        public double StartParameter { get; set; }
        public double EndParameter { get; set; } = Math.PI * 2;
        public override string ObjectName => "ELLIPSE";
    }

    [Flags]
    public enum LwPolylineFlags : short
    {
        Default = 0,
        Closed = 1,
        Plinegen = 128,
    }

    public class LwPolyline : Entity
    {
        public class Vertex
        {
            public XY Location { get; set; }
            public double StartWidth { get; set; }
            public double EndWidth { get; set; }
            public double Bulge { get; set; }

            public Vertex() { }
            public Vertex(XY location) { Location = location; }
        }

        public LwPolylineFlags Flags { get; set; }
        public double Elevation { get; set; }
        public List<Vertex> Vertices { get; set; } = new List<Vertex>();
        public bool IsClosed => Flags.HasFlag(LwPolylineFlags.Closed);
        public override string ObjectName => "LWPOLYLINE";
    }

    [Flags]
    public enum PolylineFlags : short
    {
        Default = 0,
        ClosedPolylineOrClosedPolygonMeshInM = 1,
        CurveFit = 2,
        SplineFit = 4,
        Polyline3D = 8,
        PolygonMesh = 16,
        ClosedPolygonMeshInN = 32,
        PolyfaceMesh = 64,
        ContinuousLinetypePattern = 128,
    }

    public abstract class Vertex : Entity
    {
        public XYZ Location { get; set; }
        public double Bulge { get; set; }
    }

    public class Vertex2D : Vertex
    {
        public override string ObjectName => "VERTEX";
    }

    public class Vertex3D : Vertex
    {
        public override string ObjectName => "VERTEX";
    }

    public class Polyline2D : Entity
    {
        public PolylineFlags Flags { get; set; }
        public List<Vertex2D> Vertices { get; } = new List<Vertex2D>();
        public bool IsClosed => Flags.HasFlag(PolylineFlags.ClosedPolylineOrClosedPolygonMeshInM);
        public override string ObjectName => "POLYLINE";
    }

    public class Polyline3D : Entity
    {
        public PolylineFlags Flags { get; set; }
        public List<Vertex3D> Vertices { get; } = new List<Vertex3D>();
        public bool IsClosed => Flags.HasFlag(PolylineFlags.ClosedPolylineOrClosedPolygonMeshInM);
        public override string ObjectName => "POLYLINE";
    }

    [Flags]
    public enum SplineFlags : short
    {
        None = 0,
        Closed = 1,
        Periodic = 2,
        Rational = 4,
        Planar = 8,
        Linear = 16,
    }

    public class Spline : Entity
    {
        public SplineFlags Flags { get; set; }
        public int Degree { get; set; } = 3;
        public List<double> Knots { get; } = new List<double>();
        public List<double> Weights { get; } = new List<double>();
        public List<XYZ> ControlPoints { get; } = new List<XYZ>();
        public List<XYZ> FitPoints { get; } = new List<XYZ>();
        public XYZ StartTangent { get; set; }
        public XYZ EndTangent { get; set; }
        public override string ObjectName => "SPLINE";
    }

    public class TextEntity : Entity
    {
        public string Value { get; set; } = "";
        public XYZ InsertPoint { get; set; }
        public XYZ AlignmentPoint { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; } // radians
        public double WidthFactor { get; set; } = 1;
        public override string ObjectName => "TEXT";
    }

    public class MText : Entity
    {
        public string Value { get; set; } = "";
        public XYZ InsertPoint { get; set; }
        public double Height { get; set; }
        public double RectangleWidth { get; set; }
        public double Rotation { get; set; } // radians
        public override string ObjectName => "MTEXT";
    }

    public class Insert : Entity
    {
        public BlockRecord Block { get; set; }
        public XYZ InsertPoint { get; set; }
        public double XScale { get; set; } = 1;
        public double YScale { get; set; } = 1;
        public double ZScale { get; set; } = 1;
        public double Rotation { get; set; } // radians
        public override string ObjectName => "INSERT";
    }

    public abstract class Dimension : Entity
    {
        public XYZ DefinitionPoint { get; set; }
        public XYZ TextMiddlePoint { get; set; }
        public string Text { get; set; }
        public string BlockName { get; set; }
        public double TextRotation { get; set; }
        internal double StoredMeasurement { get; set; }
        public virtual double Measurement => StoredMeasurement;
        public override string ObjectName => "DIMENSION";
    }

    public class DimensionAligned : Dimension
    {
        public XYZ FirstPoint { get; set; }
        public XYZ SecondPoint { get; set; }
        public double ExtLineRotation { get; set; }

        public override double Measurement
        {
            get
            {
                double dx = SecondPoint.X - FirstPoint.X, dy = SecondPoint.Y - FirstPoint.Y, dz = SecondPoint.Z - FirstPoint.Z;
                return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
        }
    }

    // A rotated (horizontal, vertical or any angle) linear dimension: the distance projected on Rotation.
    public class DimensionLinear : DimensionAligned
    {
        public double Rotation { get; set; } // radians

        public override double Measurement
        {
            get
            {
                double dx = SecondPoint.X - FirstPoint.X, dy = SecondPoint.Y - FirstPoint.Y;
                return Math.Abs(dx * Math.Cos(Rotation) + dy * Math.Sin(Rotation));
            }
        }
    }

    /// <summary>
    /// These four types have empty bodies in this stub, so they carry none of the geometry points
    /// that ACadSharp's matching dimension classes define, and their Measurement only returns the
    /// stored value.
    /// </summary>
    public class DimensionAngular2Line : Dimension { }
    public class DimensionAngular3Pt : Dimension { }
    public class DimensionDiameter : Dimension { }
    public class DimensionRadius : Dimension { }
    public class DimensionOrdinate : Dimension { }

    public class Hatch : Entity
    {
        public string PatternName { get; set; } = "";
        public bool IsSolid { get; set; }
        public double Elevation { get; set; }
        public List<BoundaryPath> Paths { get; } = new List<BoundaryPath>();
        public override string ObjectName => "HATCH";

        public class BoundaryPath
        {
            public int Flags { get; set; }
            public List<Edge> Edges { get; } = new List<Edge>();
            public bool IsPolyline => (Flags & 2) != 0;

            public abstract class Edge { }

            public class Line : Edge
            {
                public XY Start { get; set; }
                public XY End { get; set; }
            }

            // Angles in radians.
            public class Arc : Edge
            {
                public XY Center { get; set; }
                public double Radius { get; set; }
                public double StartAngle { get; set; }
                public double EndAngle { get; set; }
                public bool CounterClockWise { get; set; }
            }

            public class Ellipse : Edge
            {
                public XY Center { get; set; }
                public XY MajorAxisEndPoint { get; set; }
                public double MinorToMajorRatio { get; set; }
                public double StartAngle { get; set; }
                public double EndAngle { get; set; }
                public bool CounterClockWise { get; set; }
            }

            public class Spline : Edge
            {
                public int Degree { get; set; }
                public bool Rational { get; set; }
                public bool Periodic { get; set; }
                public List<double> Knots { get; } = new List<double>();
                public List<XYZ> ControlPoints { get; } = new List<XYZ>(); // Z holds the weight
                public List<XY> FitPoints { get; } = new List<XY>();
            }

            // Vertices: X, Y and the bulge in Z.
            public class Polyline : Edge
            {
                public bool HasBulge { get; set; }
                public bool IsClosed { get; set; }
                public List<XYZ> Vertices { get; } = new List<XYZ>();
            }
        }
    }
}
