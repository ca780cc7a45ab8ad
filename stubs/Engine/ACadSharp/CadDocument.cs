// Stand-in for ACadSharp's document model (CadDocument, header, colours, layer and block tables); filled by DwgReader from DXF text.
using System;
using System.Collections;
using System.Collections.Generic;
using ACadSharp.Entities;
using ACadSharp.Header;
using ACadSharp.Tables;

namespace CSMath
{
    public struct XY
    {
        public double X;
        public double Y;

        public XY(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => $"{X},{Y}";
    }

    public struct XYZ
    {
        public double X;
        public double Y;
        public double Z;

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString() => $"{X},{Y},{Z}";
    }
}

namespace ACadSharp
{
    public enum ACadVersion
    {
        Unknown = -1,
        AC1009,
        AC1012,
        AC1014,
        AC1015,
        AC1018,
        AC1021,
        AC1024,
        AC1027,
        AC1032,
    }

    public class CadDocument
    {
        public CadHeader Header { get; } = new CadHeader();
        /// <summary>
        /// These tables start empty in this stub, unlike ACadSharp's CadDocument, which begins with
        /// its default entries such as layer 0; DwgReader.Read therefore adds layer 0 itself.
        /// </summary>
        public Table<Layer> Layers { get; } = new Table<Layer>();
        public Table<BlockRecord> BlockRecords { get; } = new Table<BlockRecord>();

        // The model space entities, in drawing order.
        public List<Entity> Entities { get; } = new List<Entity>();
    }

    // An AutoCAD colour: an ACI index (0 ByBlock, 256 ByLayer, 1..255 palette) or a 24-bit true colour.
    public readonly struct Color : IEquatable<Color>
    {
        private readonly short _index;
        private readonly int _rgb; // -1 unless a true colour

        public static Color ByLayer => new Color((short)256);
        public static Color ByBlock => new Color((short)0);

        public Color(short index)
        {
            _index = index;
            _rgb = -1;
        }

        public Color(byte r, byte g, byte b)
        {
            _index = -1;
            _rgb = (r << 16) | (g << 8) | b;
        }

        public short Index => _index;
        public bool IsTrueColor => _rgb >= 0;
        public bool IsByLayer => !IsTrueColor && _index == 256;
        public bool IsByBlock => !IsTrueColor && _index == 0;
        public byte R => GetRgb()[0];
        public byte G => GetRgb()[1];
        public byte B => GetRgb()[2];

        public ReadOnlySpan<byte> GetRgb()
        {
            if (IsTrueColor)
                return new[] { (byte)(_rgb >> 16), (byte)(_rgb >> 8), (byte)_rgb };
            if (_index < 1 || _index > 255)
                throw new InvalidOperationException($"Color index {_index} has no RGB value (ByLayer or ByBlock).");
            return AciToRgb(_index);
        }

        // The standard AutoCAD Color Index palette.
        public static byte[] AciToRgb(int index)
        {
            switch (index)
            {
                case 1: return new byte[] { 255, 0, 0 };
                case 2: return new byte[] { 255, 255, 0 };
                case 3: return new byte[] { 0, 255, 0 };
                case 4: return new byte[] { 0, 255, 255 };
                case 5: return new byte[] { 0, 0, 255 };
                case 6: return new byte[] { 255, 0, 255 };
                case 7: return new byte[] { 255, 255, 255 };
                case 8: return new byte[] { 128, 128, 128 };
                case 9: return new byte[] { 192, 192, 192 };
            }
            if (index >= 250)
            {
                byte[] greys = { 51, 80, 105, 130, 190, 255 };
                byte v = greys[index - 250];
                return new[] { v, v, v };
            }
            // 10..249: 24 hues 15 degrees apart; within each ten, five value levels, full then half saturation.
            double hue = (index / 10 - 1) * 15.0;
            int k = index % 10;
            double value = new[] { 255.0, 165.0, 127.0, 76.0, 38.0 }[k / 2];
            double sat = k % 2 == 0 ? 1.0 : 0.5;
            double c = value * sat;
            double h = hue / 60.0;
            double x = c * (1 - Math.Abs(h % 2 - 1));
            double m = value - c;
            double r, g, b;
            if (h < 1) { r = c; g = x; b = 0; }
            else if (h < 2) { r = x; g = c; b = 0; }
            else if (h < 3) { r = 0; g = c; b = x; }
            else if (h < 4) { r = 0; g = x; b = c; }
            else if (h < 5) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return new[] { (byte)(r + m), (byte)(g + m), (byte)(b + m) };
        }

        public bool Equals(Color other) => _index == other._index && _rgb == other._rgb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(_index, _rgb);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        public override string ToString()
        {
            if (IsTrueColor) return $"RGB:{_rgb >> 16 & 255},{_rgb >> 8 & 255},{_rgb & 255}";
            if (IsByLayer) return "ByLayer";
            if (IsByBlock) return "ByBlock";
            return "Index:" + _index;
        }
    }
}

namespace ACadSharp.Types.Units
{
    public enum UnitsType : short
    {
        Unitless = 0,
        Inches = 1,
        Feet = 2,
        Miles = 3,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
        Kilometers = 7,
        Microinches = 8,
        Mils = 9,
        Yards = 10,
        Angstroms = 11,
        Nanometers = 12,
        Microns = 13,
        Decimeters = 14,
        Decameters = 15,
        Hectometers = 16,
        Gigameters = 17,
        AstronomicalUnits = 18,
        LightYears = 19,
        Parsecs = 20,
        USSurveyFeet = 21,
        USSurveyInch = 22,
        USSurveyYard = 23,
        USSurveyMile = 24,
    }
}

namespace ACadSharp.Header
{
    public class CadHeader
    {
        public ACadVersion Version { get; set; } = ACadVersion.Unknown;
        public ACadSharp.Types.Units.UnitsType InsUnits { get; set; } = ACadSharp.Types.Units.UnitsType.Unitless;
    }
}

namespace ACadSharp.Tables
{
    public abstract class TableEntry
    {
        public string Name { get; set; }
    }

    public class Layer : TableEntry
    {
        public Color Color { get; set; } = new Color(7);
        public bool IsOn { get; set; } = true;

        public Layer(string name)
        {
            Name = name;
        }
    }

    public class BlockRecord : TableEntry
    {
        public List<Entity> Entities { get; } = new List<Entity>();

        public BlockRecord(string name)
        {
            Name = name;
        }
    }

    // A symbol table: entries by name, case-insensitive as AutoCAD names are.
    public class Table<T> : IEnumerable<T> where T : TableEntry
    {
        private readonly List<T> _entries = new List<T>();
        private readonly Dictionary<string, T> _byName = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        public int Count => _entries.Count;
        public T this[string name] => _byName[name];

        public bool TryGetValue(string name, out T entry) => _byName.TryGetValue(name ?? "", out entry);
        public bool Contains(string name) => _byName.ContainsKey(name ?? "");

        /// <summary>
        /// A name already present, compared without case, is silently ignored here, while
        /// ACadSharp's table throws on a duplicate name. ReadTables and ReadBlocks rely on this,
        /// since they call Add again on an entry they just found by name.
        /// </summary>
        public void Add(T entry)
        {
            if (_byName.ContainsKey(entry.Name)) return;
            _entries.Add(entry);
            _byName[entry.Name] = entry;
        }

        public IEnumerator<T> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
