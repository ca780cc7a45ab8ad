// Stand-in for ACadSharp's DwgReader: DWG is a closed binary format no served package reads, so this reads the same
// drawing from its DXF text form (group-code/value pairs): HEADER ($ACADVER, $INSUNITS), TABLES (LAYER), BLOCKS, ENTITIES.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ACadSharp.Entities;
using ACadSharp.Tables;
using ACadSharp.Types.Units;
using CSMath;

namespace ACadSharp.IO
{
    public class DwgReader : IDisposable
    {
        private readonly string _path;
        private List<(int Code, string Value)> _pairs;
        private int _pos;
        private CadDocument _doc;
        private readonly List<(Insert Insert, string Name)> _inserts = new List<(Insert, string)>();

        public DwgReader(string filename)
        {
            _path = filename ?? throw new ArgumentNullException(nameof(filename));
        }

        /// <summary>
        /// Dispose does nothing in this stub because Read loads the whole file with
        /// File.ReadAllText and keeps no handle open; ACadSharp's reader releases its file stream
        /// here.
        /// </summary>
        public void Dispose() { }

        public CadDocument Read()
        {
            if (!File.Exists(_path))
                throw new FileNotFoundException("File not found: " + _path, _path);

            _pairs = ReadPairs(File.ReadAllText(_path, Encoding.UTF8));
            _pos = 0;
            _inserts.Clear();
            _doc = new CadDocument();
            _doc.Layers.Add(new Layer("0"));

            while (_pos < _pairs.Count)
            {
                var (code, value) = _pairs[_pos++];
                if (code != 0) continue;
                if (value == "EOF") break;
                if (value != "SECTION") continue;
                string section = _pos < _pairs.Count && _pairs[_pos].Code == 2 ? _pairs[_pos++].Value : "";
                switch (section)
                {
                    case "HEADER": ReadHeader(); break;
                    case "TABLES": ReadTables(); break;
                    case "BLOCKS": ReadBlocks(); break;
                    case "ENTITIES": ReadEntities(_doc.Entities, "ENDSEC", true); break;
                    default: SkipTo("ENDSEC"); break;
                }
            }

            foreach (var (insert, name) in _inserts)
                insert.Block = _doc.BlockRecords.TryGetValue(name, out var block) ? block : null;
            return _doc;
        }

        // ---------------------------------------------------------------- pairs

        private static List<(int, string)> ReadPairs(string text)
        {
            if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
            // ACadSharp's DwgReader parses the binary DWG that begins with an AC10xx version tag,
            // but this stub stops such input, and binary DXF, with NotSupportedException. Text
            // that passes still has to hold integer group-code lines and at least one SECTION, or
            // InvalidDataException follows.
            if (text.StartsWith("AC10", StringComparison.Ordinal) || text.StartsWith("AutoCAD Binary DXF", StringComparison.Ordinal))
                throw new NotSupportedException("Binary DWG/DXF data cannot be read here; only the DXF text form is supported.");

            string[] lines = text.Split('\n');
            var pairs = new List<(int, string)>(lines.Length / 2);
            bool sawSection = false;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string codeLine = lines[i].Trim();
                if (codeLine.Length == 0 && i + 2 >= lines.Length) break;
                if (!int.TryParse(codeLine, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    throw new InvalidDataException($"Not a DXF text drawing: line {i + 1} is not a group code.");
                string value = lines[i + 1].TrimEnd('\r');
                if (code != 1 && code != 3 && code != 999)
                    value = value.Trim();
                if (code == 0 && value == "SECTION") sawSection = true;
                pairs.Add((code, value));
            }
            if (!sawSection)
                throw new InvalidDataException("Not a DXF text drawing: no SECTION found.");
            return pairs;
        }

        private void SkipTo(string marker)
        {
            while (_pos < _pairs.Count)
            {
                var (code, value) = _pairs[_pos++];
                if (code == 0 && value == marker) return;
            }
        }

        // Reads the pairs of one record (up to the next code 0) after its code-0 type line.
        private List<(int Code, string Value)> ReadRecord()
        {
            var list = new List<(int, string)>();
            while (_pos < _pairs.Count && _pairs[_pos].Code != 0)
                list.Add(_pairs[_pos++]);
            return list;
        }

        // ---------------------------------------------------------------- sections

        private void ReadHeader()
        {
            // Only $ACADVER and $INSUNITS are kept and every other header variable is skipped,
            // whereas ACadSharp fills the whole CadHeader. A version name that is not an
            // ACadVersion member becomes Unknown, and $INSUNITS is cast to UnitsType without any
            // range check.
            string variable = null;
            while (_pos < _pairs.Count)
            {
                var (code, value) = _pairs[_pos++];
                if (code == 0 && value == "ENDSEC") return;
                if (code == 9) { variable = value; continue; }
                if (variable == "$ACADVER" && code == 1)
                    _doc.Header.Version = Enum.TryParse(value.Trim(), out ACadVersion v) ? v : ACadVersion.Unknown;
                else if (variable == "$INSUNITS" && code == 70)
                    _doc.Header.InsUnits = (UnitsType)ParseInt(value);
            }
        }

        private void ReadTables()
        {
            while (_pos < _pairs.Count)
            {
                var (code, value) = _pairs[_pos++];
                if (code != 0) continue;
                if (value == "ENDSEC") return;
                // Only LAYER records are read in this stub; the other symbol tables that ACadSharp
                // loads, such as linetypes and text styles, are passed over record by record until
                // ENDSEC.
                if (value != "LAYER") continue;

                var rec = ReadRecord();
                string name = Str(rec, 2, null);
                if (name == null) continue;
                var layer = _doc.Layers.TryGetValue(name, out var existing) ? existing : new Layer(name);
                int aci = Int(rec, 62, 7);
                layer.IsOn = aci >= 0;
                layer.Color = ReadColor(rec, Math.Abs(aci));
                _doc.Layers.Add(layer);
            }
        }

        private void ReadBlocks()
        {
            while (_pos < _pairs.Count)
            {
                var (code, value) = _pairs[_pos++];
                if (code != 0) continue;
                if (value == "ENDSEC") return;
                if (value != "BLOCK") continue;

                var rec = ReadRecord();
                string name = Str(rec, 2, "");
                var block = _doc.BlockRecords.TryGetValue(name, out var existing) ? existing : new BlockRecord(name);
                _doc.BlockRecords.Add(block);
                ReadEntities(block.Entities, "ENDBLK", false);
                ReadRecord(); // ENDBLK's own pairs
            }
        }

        // Reads entities until the code-0 marker; VERTEX/ATTRIB/SEQEND records belong to the entity before them.
        private void ReadEntities(List<Entity> target, string endMarker, bool modelSpaceOnly)
        {
            Entity owner = null;
            while (_pos < _pairs.Count)
            {
                var (code, type) = _pairs[_pos++];
                if (code != 0) continue;
                if (type == endMarker) return;
                if (type == "ENDSEC") { _pos--; return; }

                var rec = ReadRecord();
                if (type == "VERTEX")
                {
                    AddVertex(owner, rec);
                    continue;
                }
                // ATTRIB records are dropped in this stub, whereas ACadSharp attaches them to the
                // preceding insert's attributes. SEQEND is skipped too, but owner is left as it
                // was, so a later stray VERTEX would still go to the last polyline.
                if (type == "ATTRIB" || type == "SEQEND")
                    continue;

                Entity entity = CreateEntity(type, rec);
                owner = entity;
                if (entity == null) continue;
                // Paper-space entities (group 67 set to 1) in ENTITIES are discarded here, while
                // ACadSharp keeps them under the paper-space block. They still become owner, so
                // any VERTEX records that follow them are read and then lost with them. Block
                // contents pass false, so nothing is filtered there.
                if (modelSpaceOnly && Int(rec, 67, 0) == 1) continue;
                target.Add(entity);
            }
        }

        // ---------------------------------------------------------------- entities

        private Entity CreateEntity(string type, List<(int Code, string Value)> rec)
        {
            Entity e;
            switch (type)
            {
                case "LINE":
                    e = new Line { StartPoint = Pt(rec, 10), EndPoint = Pt(rec, 11) };
                    break;
                case "POINT":
                    e = new Point { Location = Pt(rec, 10) };
                    break;
                case "CIRCLE":
                    e = new Circle { Center = Pt(rec, 10), Radius = Dbl(rec, 40, 0) };
                    break;
                case "ARC":
                    e = new Arc
                    {
                        Center = Pt(rec, 10),
                        Radius = Dbl(rec, 40, 0),
                        StartAngle = Rad(Dbl(rec, 50, 0)),
                        EndAngle = Rad(Dbl(rec, 51, 360)),
                    };
                    break;
                case "ELLIPSE":
                    e = new Ellipse
                    {
                        Center = Pt(rec, 10),
                        MajorAxisEndPoint = Pt(rec, 11),
                        RadiusRatio = Dbl(rec, 40, 1),
                        StartParameter = Dbl(rec, 41, 0),
                        EndParameter = Dbl(rec, 42, Math.PI * 2),
                    };
                    break;
                case "LWPOLYLINE":
                    e = ReadLwPolyline(rec);
                    break;
                case "POLYLINE":
                {
                    var flags = (PolylineFlags)Int(rec, 70, 0);
                    if ((flags & (PolylineFlags.PolygonMesh | PolylineFlags.PolyfaceMesh)) != 0)
                        e = new UnknownEntity("POLYLINE");
                    else if (flags.HasFlag(PolylineFlags.Polyline3D))
                        e = new Polyline3D { Flags = flags };
                    else
                        e = new Polyline2D { Flags = flags };
                    break;
                }
                case "SPLINE":
                    e = ReadSpline(rec);
                    break;
                case "TEXT":
                    e = new TextEntity
                    {
                        Value = Str(rec, 1, ""),
                        InsertPoint = Pt(rec, 10),
                        AlignmentPoint = Pt(rec, 11),
                        Height = Dbl(rec, 40, 0),
                        Rotation = Rad(Dbl(rec, 50, 0)),
                        WidthFactor = Dbl(rec, 41, 1),
                    };
                    break;
                case "MTEXT":
                    e = ReadMText(rec);
                    break;
                case "INSERT":
                {
                    var insert = new Insert
                    {
                        InsertPoint = Pt(rec, 10),
                        XScale = Dbl(rec, 41, 1),
                        YScale = Dbl(rec, 42, 1),
                        ZScale = Dbl(rec, 43, 1),
                        Rotation = Rad(Dbl(rec, 50, 0)),
                    };
                    _inserts.Add((insert, Str(rec, 2, "")));
                    e = insert;
                    break;
                }
                case "DIMENSION":
                    e = ReadDimension(rec);
                    break;
                case "HATCH":
                    e = ReadHatch(rec);
                    break;
                default:
                    e = new UnknownEntity(type);
                    break;
            }

            ReadCommon(e, rec);
            return e;
        }

        private void ReadCommon(Entity e, List<(int Code, string Value)> rec)
        {
            string handle = Str(rec, 5, null);
            if (handle != null && ulong.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong h))
                e.Handle = h;
            string layerName = Str(rec, 8, "0");
            if (!_doc.Layers.TryGetValue(layerName, out var layer))
            {
                layer = new Layer(layerName);
                _doc.Layers.Add(layer);
            }
            e.Layer = layer;
            e.Color = ReadColor(rec, Int(rec, 62, 256));
        }

        private static Color ReadColor(List<(int Code, string Value)> rec, int aci)
        {
            int i = Find(rec, 420);
            if (i >= 0)
            {
                int rgb = ParseInt(rec[i].Value);
                return new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            }
            return new Color((short)aci);
        }

        private void AddVertex(Entity owner, List<(int Code, string Value)> rec)
        {
            var location = Pt(rec, 10);
            double bulge = Dbl(rec, 42, 0);
            if (owner is Polyline2D p2)
            {
                var v = new Vertex2D { Location = location, Bulge = bulge };
                ReadCommon(v, rec);
                p2.Vertices.Add(v);
            }
            else if (owner is Polyline3D p3)
            {
                var v = new Vertex3D { Location = location, Bulge = bulge };
                ReadCommon(v, rec);
                p3.Vertices.Add(v);
            }
        }

        private static LwPolyline ReadLwPolyline(List<(int Code, string Value)> rec)
        {
            var poly = new LwPolyline
            {
                Flags = (LwPolylineFlags)Int(rec, 70, 0),
                Elevation = Dbl(rec, 38, 0),
            };
            LwPolyline.Vertex v = null;
            double x = 0;
            foreach (var (code, value) in rec)
            {
                switch (code)
                {
                    case 10:
                        x = ParseDouble(value);
                        v = new LwPolyline.Vertex(new XY(x, 0));
                        poly.Vertices.Add(v);
                        break;
                    case 20:
                        if (v != null) v.Location = new XY(x, ParseDouble(value));
                        break;
                    case 40: if (v != null) v.StartWidth = ParseDouble(value); break;
                    case 41: if (v != null) v.EndWidth = ParseDouble(value); break;
                    case 42: if (v != null) v.Bulge = ParseDouble(value); break;
                }
            }
            return poly;
        }

        private static Spline ReadSpline(List<(int Code, string Value)> rec)
        {
            var s = new Spline
            {
                Flags = (SplineFlags)Int(rec, 70, 0),
                Degree = Int(rec, 71, 3),
                StartTangent = Pt(rec, 12),
                EndTangent = Pt(rec, 13),
            };
            for (int i = 0; i < rec.Count; i++)
            {
                var (code, value) = rec[i];
                switch (code)
                {
                    case 40: s.Knots.Add(ParseDouble(value)); break;
                    case 41: s.Weights.Add(ParseDouble(value)); break;
                    case 10: s.ControlPoints.Add(PtAt(rec, i)); break;
                    case 11: s.FitPoints.Add(PtAt(rec, i)); break;
                }
            }
            return s;
        }

        private static MText ReadMText(List<(int Code, string Value)> rec)
        {
            var sb = new StringBuilder();
            foreach (var (code, value) in rec)
                if (code == 3) sb.Append(value);
            sb.Append(Str(rec, 1, ""));

            var m = new MText
            {
                Value = sb.ToString(),
                InsertPoint = Pt(rec, 10),
                Height = Dbl(rec, 40, 0),
                RectangleWidth = Dbl(rec, 41, 0),
                Rotation = Rad(Dbl(rec, 50, 0)),
            };
            if (Find(rec, 11) >= 0)
            {
                var dir = Pt(rec, 11);
                m.Rotation = Math.Atan2(dir.Y, dir.X);
            }
            return m;
        }

        private static Dimension ReadDimension(List<(int Code, string Value)> rec)
        {
            Dimension d;
            switch (Int(rec, 70, 0) & 0x0F)
            {
                case 0:
                    d = new DimensionLinear
                    {
                        FirstPoint = Pt(rec, 13),
                        SecondPoint = Pt(rec, 14),
                        Rotation = Rad(Dbl(rec, 50, 0)),
                        ExtLineRotation = Rad(Dbl(rec, 52, 0)),
                    };
                    break;
                case 1:
                    d = new DimensionAligned
                    {
                        FirstPoint = Pt(rec, 13),
                        SecondPoint = Pt(rec, 14),
                        ExtLineRotation = Rad(Dbl(rec, 52, 0)),
                    };
                    break;
                case 2: d = new DimensionAngular2Line(); break;
                case 3: d = new DimensionDiameter(); break;
                case 4: d = new DimensionRadius(); break;
                case 5: d = new DimensionAngular3Pt(); break;
                default: d = new DimensionOrdinate(); break;
            }
            d.DefinitionPoint = Pt(rec, 10);
            d.TextMiddlePoint = Pt(rec, 11);
            d.Text = Str(rec, 1, null);
            d.BlockName = Str(rec, 2, null);
            d.TextRotation = Rad(Dbl(rec, 53, 0));
            d.StoredMeasurement = Dbl(rec, 42, 0);
            return d;
        }

        // HATCH: its codes repeat (10/20 for the elevation, the boundary vertices and the seeds), so it is read in order.
        private static Hatch ReadHatch(List<(int Code, string Value)> rec)
        {
            var hatch = new Hatch
            {
                PatternName = Str(rec, 2, ""),
                IsSolid = Int(rec, 70, 0) == 1,
                Elevation = Dbl(rec, 30, 0),
            };
            // Only the boundary paths are read. The pattern definition and seed points that follow
            // them are left unread, unlike ACadSharp's Hatch, which keeps them. With no group 91
            // the hatch has no paths, and a path count larger than the paths present stops when
            // SkipTo runs off the record.
            int i = Find(rec, 91);
            if (i < 0) return hatch;
            int pathCount = ParseInt(rec[i++].Value);
            var c = new Cursor(rec, i);

            for (int p = 0; p < pathCount && !c.End; p++)
            {
                if (!c.SkipTo(92)) break;
                var path = new Hatch.BoundaryPath { Flags = c.Int(92) };
                hatch.Paths.Add(path);

                if (path.IsPolyline)
                {
                    var poly = new Hatch.BoundaryPath.Polyline { HasBulge = c.Int(72) != 0, IsClosed = c.Int(73) != 0 };
                    int n = c.Int(93);
                    for (int k = 0; k < n; k++)
                    {
                        double x = c.Dbl(10), y = c.Dbl(20);
                        double bulge = c.Peek == 42 ? c.Dbl(42) : 0;
                        poly.Vertices.Add(new XYZ(x, y, bulge));
                    }
                    path.Edges.Add(poly);
                }
                else
                {
                    int edges = c.Int(93);
                    for (int k = 0; k < edges; k++)
                        path.Edges.Add(ReadHatchEdge(c));
                }

                int sources = c.Peek == 97 ? c.Int(97) : 0;
                for (int k = 0; k < sources && c.Peek == 330; k++)
                    c.Str(330);
            }
            return hatch;
        }

        private static Hatch.BoundaryPath.Edge ReadHatchEdge(Cursor c)
        {
            int type = c.Int(72);
            switch (type)
            {
                case 1:
                    return new Hatch.BoundaryPath.Line
                    {
                        Start = new XY(c.Dbl(10), c.Dbl(20)),
                        End = new XY(c.Dbl(11), c.Dbl(21)),
                    };
                case 2:
                    return new Hatch.BoundaryPath.Arc
                    {
                        Center = new XY(c.Dbl(10), c.Dbl(20)),
                        Radius = c.Dbl(40),
                        StartAngle = Rad(c.Dbl(50)),
                        EndAngle = Rad(c.Dbl(51)),
                        CounterClockWise = c.Int(73) != 0,
                    };
                case 3:
                    return new Hatch.BoundaryPath.Ellipse
                    {
                        Center = new XY(c.Dbl(10), c.Dbl(20)),
                        MajorAxisEndPoint = new XY(c.Dbl(11), c.Dbl(21)),
                        MinorToMajorRatio = c.Dbl(40),
                        StartAngle = Rad(c.Dbl(50)),
                        EndAngle = Rad(c.Dbl(51)),
                        CounterClockWise = c.Int(73) != 0,
                    };
                case 4:
                {
                    var s = new Hatch.BoundaryPath.Spline
                    {
                        Degree = c.Int(94),
                        Rational = c.Int(73) != 0,
                        Periodic = c.Int(74) != 0,
                    };
                    int knots = c.Int(95), points = c.Int(96);
                    for (int k = 0; k < knots; k++) s.Knots.Add(c.Dbl(40));
                    for (int k = 0; k < points; k++)
                    {
                        double x = c.Dbl(10), y = c.Dbl(20);
                        double w = c.Peek == 42 ? c.Dbl(42) : 1;
                        s.ControlPoints.Add(new XYZ(x, y, w));
                    }
                    if (c.Peek == 97)
                    {
                        int fit = c.Int(97);
                        for (int k = 0; k < fit; k++) s.FitPoints.Add(new XY(c.Dbl(11), c.Dbl(21)));
                        if (c.Peek == 12) { c.Dbl(12); c.Dbl(22); }
                        if (c.Peek == 13) { c.Dbl(13); c.Dbl(23); }
                    }
                    return s;
                }
                default:
                    throw new InvalidDataException($"Unknown hatch edge type {type}.");
            }
        }

        private sealed class Cursor
        {
            private readonly List<(int Code, string Value)> _rec;
            private int _i;

            public Cursor(List<(int Code, string Value)> rec, int start)
            {
                _rec = rec;
                _i = start;
            }

            public bool End => _i >= _rec.Count;
            public int Peek => End ? -1 : _rec[_i].Code;

            public bool SkipTo(int code)
            {
                while (!End && _rec[_i].Code != code) _i++;
                return !End;
            }

            public string Str(int code)
            {
                if (Peek != code)
                    throw new InvalidDataException($"HATCH: expected group {code}, found {Peek}.");
                return _rec[_i++].Value;
            }

            public int Int(int code) => ParseInt(Str(code));
            public double Dbl(int code) => ParseDouble(Str(code));
        }

        // ---------------------------------------------------------------- values

        private static double Rad(double degrees) => degrees * Math.PI / 180.0;

        private static int Find(List<(int Code, string Value)> rec, int code)
        {
            for (int i = 0; i < rec.Count; i++)
                if (rec[i].Code == code) return i;
            return -1;
        }

        private static string Str(List<(int Code, string Value)> rec, int code, string fallback)
        {
            int i = Find(rec, code);
            return i >= 0 ? rec[i].Value : fallback;
        }

        private static int Int(List<(int Code, string Value)> rec, int code, int fallback)
        {
            int i = Find(rec, code);
            return i >= 0 ? ParseInt(rec[i].Value) : fallback;
        }

        private static double Dbl(List<(int Code, string Value)> rec, int code, double fallback)
        {
            int i = Find(rec, code);
            return i >= 0 ? ParseDouble(rec[i].Value) : fallback;
        }

        // A point: X at code, Y at code+10, Z at code+20 (each optional).
        private static XYZ Pt(List<(int Code, string Value)> rec, int code)
        {
            int i = Find(rec, code);
            return i >= 0 ? PtAt(rec, i) : new XYZ(0, Dbl(rec, code + 10, 0), Dbl(rec, code + 20, 0));
        }

        // The point whose X is at index i, with its Y and Z right after it.
        private static XYZ PtAt(List<(int Code, string Value)> rec, int i)
        {
            int code = rec[i].Code;
            double x = ParseDouble(rec[i].Value), y = 0, z = 0;
            if (i + 1 < rec.Count && rec[i + 1].Code == code + 10) y = ParseDouble(rec[i + 1].Value);
            if (i + 2 < rec.Count && rec[i + 2].Code == code + 20) z = ParseDouble(rec[i + 2].Value);
            return new XYZ(x, y, z);
        }

        private static int ParseInt(string s)
        {
            s = s.Trim();
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) return v;
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return (int)l;
            return (int)ParseDouble(s);
        }

        private static double ParseDouble(string s)
        {
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) return v;
            throw new InvalidDataException($"Not a number: '{s}'.");
        }
    }
}
