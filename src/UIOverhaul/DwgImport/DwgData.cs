/*
 * Plain data containers with no logic. DwgDrawingRenderer and DwgFillRenderer read them; both
 * convert points by subtracting the centre of BoundsMin and BoundsMax and multiplying by
 * UnitsToMeters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// A polyline/shape read from a DWG file, in drawing units.
    /// </summary>
    public class DwgShape
    {
        /// <summary>
        /// Points are in drawing units; DWG y becomes Unity z once converted.
        /// </summary>
        public List<Vector2> Points;
        public bool IsClosed;
        public string LayerName;
        public DwgEntityType EntityType;
        public Color32 Color = new Color32(255, 255, 255, 255);
    }

    /// <summary>
    /// A TEXT or MTEXT entity read from a DWG file.
    /// </summary>
    public class DwgText
    {
        public string Content;
        public Vector2 Position;
        /// <summary>
        /// In drawing units; DwgDrawingRenderer multiplies it by UnitsToMeters and uses the result
        /// as the label's uniform scale.
        /// </summary>
        public float Height;
        /// <summary>
        /// Degrees; applied as a negative turn about the label's axis when it is laid flat.
        /// </summary>
        public float RotationDeg;
        public string LayerName;
        public bool IsMText;
        public Color32 Color = new Color32(255, 255, 255, 255);
    }

    /// <summary>
    /// A dimension entity read from a DWG file.
    /// </summary>
    public class DwgDimension
    {
        public Vector2 FirstPoint;
        public Vector2 SecondPoint;
        public double Measurement;
        public double RotationRad;
        public string LayerName;
    }

    /// <summary>
    /// Everything read from a DWG file that the renderers need.
    /// </summary>
    public class DwgData
    {
        /// <summary>
        /// Their midpoint becomes the local origin, so the drawing appears centred near (0, 0).
        /// </summary>
        public Vector2 BoundsMin;
        public Vector2 BoundsMax;
        public string Version;
        public int TotalEntityCount;
        public int InsUnits;
        public List<DwgShape> Shapes = new List<DwgShape>();
        public List<DwgDimension> Dimensions = new List<DwgDimension>();
        public List<DwgText> Texts = new List<DwgText>();
        /// <summary>
        /// Default 0.001; both renderers also substitute 0.001 when this is zero or negative.
        /// </summary>
        public float UnitsToMeters = 0.001f;
    }
}
