/*
 * Turns a DWG drawing read through ACadSharp into a DwgData of 2D polylines, texts and dimensions
 * in drawing units, plus bounds and a units-to-meters factor. Parse and ExtractDataCoroutine share
 * one pipeline. InitializeExtraction fills a fresh ExtractionContext from the header,
 * ProcessEntity runs once per model-space entity in document order, and FinalizeExtraction then
 * settles bounds and units, so the three must run in that order on the same context. ProcessEntity
 * sorts entities by type: curves go through ExtractShape and the Tessellate helpers, and block
 * inserts are expanded recursively with their transforms applied to every point. Z coordinates are
 * dropped throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Tables;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Parses DWG files using ACadSharp and extracts renderable geometry into DwgData.
    /// 
    /// Native vector linework is read directly; curves are tessellated into polylines.
    /// 
    /// Offers a synchronous parse and a Unity coroutine variant for progress reporting.
    /// </summary>
    public static class DwgParser
    {
        /// <summary>
        /// Degrees of arc per tessellated segment. 5° gives 72 segments per full circle.
        /// </summary>
        public const float ArcDegreesPerSegment = 5f;

        /// <summary>Minimum distance (mm) between consecutive points — below this, merge.</summary>
        public const double DeduplicateToleranceMm = 1.0;

        /// <summary>
        /// Per-run state passed between InitializeExtraction, ProcessEntity and FinalizeExtraction;
        /// each parse creates its own instance.
        /// </summary>
        private class ExtractionContext
        {
            /// <summary>
            /// The result being built; it is null until InitializeExtraction runs.
            /// </summary>
            public DwgData Data;
            /// <summary>
            /// Bounds of top-level shapes only, not block contents. They start inverted so the
            /// first Vector2.Min/Max replaces both corners, and they mean something only once
            /// HasPrimaryBounds is true.
            /// </summary>
            public Vector2 PrimaryBoundsMin = new Vector2(float.MaxValue, float.MaxValue);
            public Vector2 PrimaryBoundsMax = new Vector2(float.MinValue, float.MinValue);
            public bool HasPrimaryBounds;
            /// <summary>
            /// Counts top-level shapes added; read only by the bounds log message.
            /// </summary>
            public int DirectShapeCount;
            /// <summary>
            /// Raw header INSUNITS code, kept for logging after UnitsToMeters may have been
            /// overridden.
            /// </summary>
            public int InsUnits;
        }

        /// <summary>
        /// Synchronous parse. Opens the DWG, walks ModelSpace entities, tessellates
        /// curves, extracts blocks via INSERT, returns populated DwgData. Logs errors
        /// and returns null on failure.
        /// </summary>
        public static DwgData Parse(string dwgPath)
        {
            // ReadDocument has already logged the reason when it returns null.
            CadDocument doc = ReadDocument(dwgPath);
            if (doc == null) return null;

            ExtractionContext ctx = new ExtractionContext();
            // Must run before any ProcessEntity call, because ctx.Data does not exist until then.
            InitializeExtraction(doc, ctx);

            // Only doc.Entities is walked; block definitions contribute only through Insert
            // entities met in this loop.
            foreach (Entity entity in doc.Entities)
            {
                ProcessEntity(entity, ctx);
            }

            // Bounds and the unit factor are final only after this call; before it, ctx.Data still
            // holds the inverted float.MaxValue/MinValue seeds.
            FinalizeExtraction(dwgPath, ctx);
            return ctx.Data;
        }

        /// <summary>
        /// Read a DWG document synchronously. Returns null on failure.
        /// </summary>
        public static CadDocument ReadDocument(string dwgPath)
        {
            // A missing file is reported without throwing, so callers need only the null check.
            if (!File.Exists(dwgPath))
            {
                Debug.LogError($"[DwgParser] File not found: {dwgPath}");
                return null;
            }

            try
            {
                // The document is returned from inside the using block, so the reader is disposed
                // before the caller receives it.
                using (DwgReader reader = new DwgReader(dwgPath))
                {
                    return reader.Read();
                }
            }
            catch (Exception e)
            {
                // Any exception from opening or reading lands here; only the message is logged,
                // not the stack trace.
                Debug.LogError($"[DwgParser] Failed to read DWG: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Coroutine variant of Parse for progress reporting inside the Unity Editor.
        /// onProgress fires periodically with (current, total); onComplete receives
        /// the final DwgData or null on failure.
        /// </summary>
        public static System.Collections.IEnumerator ExtractDataCoroutine(
            CadDocument doc,
            string dwgPath,
            Action<int, int> onProgress,
            Action<DwgData> onComplete,
            int entitiesPerChunk = 200)
        {
            // A null document still calls onComplete, so a caller waiting on the callback is
            // always released.
            if (doc == null)
            {
                onComplete?.Invoke(null);
                yield break;
            }

            ExtractionContext ctx = new ExtractionContext();
            InitializeExtraction(doc, ctx);

            // total is taken once before the loop and used as the denominator of every progress
            // report.
            int total = doc.Entities.Count;
            int processed = 0;
            int chunkCounter = 0;
            // Reports zero before any work, so a progress display can appear at once.
            onProgress?.Invoke(0, total);

            foreach (Entity entity in doc.Entities)
            {
                ProcessEntity(entity, ctx);
                processed++;
                chunkCounter++;

                // Example with 450 entities and the default 200: progress fires with (0,450),
                // (200,450), (400,450) and finally (450,450), and a frame is yielded after the
                // 200th and the 400th entity. A chunk size of zero or less makes this check true
                // after every entity.
                if (chunkCounter >= entitiesPerChunk)
                {
                    chunkCounter = 0;
                    onProgress?.Invoke(processed, total);
                    yield return null;
                }
            }

            // Sent even when the last chunk did not end on a yield, so progress always reaches
            // total.
            onProgress?.Invoke(total, total);
            // Same finalisation as Parse, so both entry points give identical data for the same
            // document.
            FinalizeExtraction(dwgPath, ctx);
            onComplete?.Invoke(ctx.Data);
        }

        private static void InitializeExtraction(CadDocument doc, ExtractionContext ctx)
        {
            // The header enum is stored as its integer code so InsUnitsToMeters can switch on
            // plain numbers.
            ctx.InsUnits = (int)doc.Header.InsUnits;
            float unitsToMeters = InsUnitsToMeters(ctx.InsUnits);
            // Overall bounds start inverted so any real point tightens them; FinalizeExtraction
            // resets them to zero when no shape was added.
            ctx.Data = new DwgData
            {
                Version = doc.Header.Version.ToString(),
                TotalEntityCount = doc.Entities.Count,
                BoundsMin = new Vector2(float.MaxValue, float.MaxValue),
                BoundsMax = new Vector2(float.MinValue, float.MinValue),
                InsUnits = ctx.InsUnits,
                UnitsToMeters = unitsToMeters
            };
        }

        // =========================================================================
        // Entity Dispatch
        // =========================================================================

        private static void ProcessEntity(Entity entity, ExtractionContext ctx)
        {
            DwgData data = ctx.Data;
            // A null layer and a null name both fall back to a fixed placeholder, so LayerName is
            // never null.
            string layerName = entity.Layer?.Name ?? "(no layer)";

            // --- Dimension: visual-only, outside primary bounds ---
            if (entity is DimensionLinear dimLinear)
            {
                // Dimensions keep only their two definition points, measured value and rotation,
                // and they never touch either bounds, so annotations far from the geometry cannot
                // widen the view.
                data.Dimensions.Add(new DwgDimension
                {
                    FirstPoint = new Vector2(
                        (float)dimLinear.FirstPoint.X,
                        (float)dimLinear.FirstPoint.Y),
                    SecondPoint = new Vector2(
                        (float)dimLinear.SecondPoint.X,
                        (float)dimLinear.SecondPoint.Y),
                    Measurement = dimLinear.Measurement,
                    RotationRad = dimLinear.Rotation,
                    LayerName = layerName
                });
                return;
            }

            if (entity is DimensionAligned dimAligned)
            {
                data.Dimensions.Add(new DwgDimension
                {
                    FirstPoint = new Vector2(
                        (float)dimAligned.FirstPoint.X,
                        (float)dimAligned.FirstPoint.Y),
                    SecondPoint = new Vector2(
                        (float)dimAligned.SecondPoint.X,
                        (float)dimAligned.SecondPoint.Y),
                    Measurement = dimAligned.Measurement,
                    RotationRad = 0,
                    LayerName = layerName
                });
                return;
            }

            // --- Text ---
            if (entity is MText mtext)
            {
                // MText content has its inline formatting codes stripped first. Rotation is
                // converted from radians to degrees, so π/2 becomes 90. Texts do not affect
                // bounds.
                data.Texts.Add(new DwgText
                {
                    Content = StripMTextFormatting(mtext.Value ?? ""),
                    Position = new Vector2(
                        (float)mtext.InsertPoint.X,
                        (float)mtext.InsertPoint.Y),
                    Height = (float)mtext.Height,
                    RotationDeg = (float)(mtext.Rotation * 180 / Math.PI),
                    LayerName = layerName,
                    Color = ResolveEntityColor(entity),
                    IsMText = true
                });
                return;
            }

            if (entity is TextEntity textEntity)
            {
                // Single-line text is stored as read, with no format stripping; IsMText false lets
                // consumers tell the two kinds apart.
                data.Texts.Add(new DwgText
                {
                    Content = textEntity.Value ?? "",
                    Position = new Vector2(
                        (float)textEntity.InsertPoint.X,
                        (float)textEntity.InsertPoint.Y),
                    Height = (float)textEntity.Height,
                    RotationDeg = (float)(textEntity.Rotation * 180 / Math.PI),
                    LayerName = layerName,
                    Color = ResolveEntityColor(entity),
                    IsMText = false
                });
                return;
            }

            // --- Block Insert ---
            if (entity is Insert insert)
            {
                // Block contents are added as shapes and widen only the overall bounds, never the
                // primary bounds.
                ResolveInsert(insert, data);
                return;
            }

            // --- Hatch: layover only ---
            if (entity is Hatch)
            {
                // Hatches add nothing to the data; they show up only in TotalEntityCount.
                return;
            }

            // --- Primary shape(s) ---
            DwgShape shape = ExtractShape(entity, data.UnitsToMeters);
            // ExtractShape returns null for entity types it does not handle, and those are skipped
            // without a log; shapes with an empty point list are skipped too.
            if (shape != null && shape.Points.Count > 0)
            {
                shape.LayerName = layerName;
                shape.Color = ResolveEntityColor(entity);
                data.Shapes.Add(shape);

                // Each top-level shape widens both the overall and the primary bounds;
                // FinalizeExtraction later picks between them.
                UpdateBounds(data, shape.Points);

                UpdateBoundsMinMax(shape.Points, ref ctx.PrimaryBoundsMin, ref ctx.PrimaryBoundsMax);
                ctx.HasPrimaryBounds = true;
                ctx.DirectShapeCount++;
            }
        }

        private static void FinalizeExtraction(string dwgPath, ExtractionContext ctx)
        {
            DwgData data = ctx.Data;

            // With no shapes the inverted seeds would remain, so both corners are pinned to the
            // origin.
            if (data.Shapes.Count == 0)
            {
                data.BoundsMin = Vector2.zero;
                data.BoundsMax = Vector2.zero;
            }

            // Whenever any top-level shape exists, the primary bounds replace the overall bounds,
            // so block contents never widen the final bounds in that case. The 1.5 ratio below
            // only decides whether the switch is logged.
            if (ctx.HasPrimaryBounds)
            {
                Vector2 primarySize = ctx.PrimaryBoundsMax - ctx.PrimaryBoundsMin;
                Vector2 overallSize = data.BoundsMax - data.BoundsMin;
                // Compares diagonals: primary bounds of 100×100 (diagonal about 141) with overall
                // bounds of 300×0 (diagonal 300) exceed 1.5 × 141 ≈ 212, so the message is logged.
                if (overallSize.magnitude > primarySize.magnitude * 1.5f)
                {
                    Debug.Log($"[DwgParser] Using primary bounds (direct entities): " +
                              $"{primarySize.x:F0}×{primarySize.y:F0} " +
                              $"(overall was {overallSize.x:F0}×{overallSize.y:F0}, " +
                              $"{ctx.DirectShapeCount} direct vs {data.Shapes.Count} total shapes)");
                }

                data.BoundsMin = ctx.PrimaryBoundsMin;
                data.BoundsMax = ctx.PrimaryBoundsMax;
            }

            // Only factors below 0.01 qualify: millimetres, plus unitless and unknown codes, which
            // also map to 0.001. Centimetres, at exactly 0.01, do not qualify.
            if (data.Shapes.Count > 0 && data.UnitsToMeters < 0.01f)
            {
                Vector2 size = data.BoundsMax - data.BoundsMin;
                float diagonal = size.magnitude;

                // A diagonal under 5000 drawing units is taken as meters. A 40×30 plan has
                // diagonal 50, so UnitsToMeters becomes 1 even when the header said millimetres.
                // Coordinates are not rescaled, and the dedup tolerances used during extraction
                // were computed from the declared factor.
                if (diagonal > 0 && diagonal < 5000)
                {
                    data.UnitsToMeters = 1.0f;
                    Debug.Log($"[DwgParser] Auto-detected meters: diagonal={diagonal:F0}, " +
                              $"declared InsUnits={ctx.InsUnits}");
                }
            }

            Vector2 boundsCenter = (data.BoundsMin + data.BoundsMax) * 0.5f;
            Vector2 boundsSize = data.BoundsMax - data.BoundsMin;

            Debug.Log($"[DwgParser] Parsed {Path.GetFileName(dwgPath)}: " +
                      $"{data.Shapes.Count} shapes, {data.Texts.Count} texts, " +
                      $"{data.Dimensions.Count} dimensions, " +
                      $"{data.TotalEntityCount} total entities, " +
                      $"units={ctx.InsUnits} (×{data.UnitsToMeters}), version {data.Version}, " +
                      $"bounds center=({boundsCenter.x:F1},{boundsCenter.y:F1}), " +
                      $"size={boundsSize.x:F1}×{boundsSize.y:F1}");
        }

        // =========================================================================
        // Helpers
        // =========================================================================

        private static void UpdateBounds(DwgData data, List<Vector2> points)
        {
            // Min and max work per component, so the box is axis-aligned and may combine x from
            // one point with y from another.
            foreach (Vector2 p in points)
            {
                data.BoundsMin = Vector2.Min(data.BoundsMin, p);
                data.BoundsMax = Vector2.Max(data.BoundsMax, p);
            }
        }

        /// <summary>
        /// Same update as UpdateBounds, but on caller-held vectors; they are passed by ref so the
        /// context fields themselves change.
        /// </summary>
        private static void UpdateBoundsMinMax(
            List<Vector2> points, ref Vector2 bMin, ref Vector2 bMax)
        {
            foreach (Vector2 p in points)
            {
                bMin = Vector2.Min(bMin, p);
                bMax = Vector2.Max(bMax, p);
            }
        }

        /// <summary>
        /// Maps DXF INSUNITS codes: 1 inches, 2 feet, 3 miles, 4 millimetres, 5 centimetres, 6
        /// meters, 7 kilometres. Any other code, including 0, gets the millimetre factor.
        /// </summary>
        private static float InsUnitsToMeters(int insUnits)
        {
            switch (insUnits)
            {
                case 1: return 0.0254f;
                case 2: return 0.3048f;
                case 3: return 1609.344f;
                case 4: return 0.001f;
                case 5: return 0.01f;
                case 6: return 1f;
                case 7: return 1000f;
                default: return 0.001f;  // unitless — assume mm
            }
        }

        private static Color32 ResolveEntityColor(Entity entity)
        {
            ACadSharp.Color cadColor = entity.Color;

            // ByLayer resolves to the layer's colour. With no layer, the ByLayer value itself goes
            // on to GetRgb.
            if (cadColor.IsByLayer && entity.Layer != null)
                cadColor = entity.Layer.Color;

            // ByBlock is not resolved against the owning insert, so it always renders white.
            if (cadColor.IsByBlock)
                return new Color32(255, 255, 255, 255);

            // If GetRgb throws for this colour, a neutral grey is used instead of failing the
            // whole parse.
            try
            {
                ReadOnlySpan<byte> rgb = cadColor.GetRgb();
                return new Color32(rgb[0], rgb[1], rgb[2], 255);
            }
            catch
            {
                return new Color32(200, 200, 200, 255);
            }
        }

        private static string StripMTextFormatting(string raw)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(raw)) return raw;

            string result = raw;
            // Paragraph breaks become newlines first so the catch-all removal at the end cannot
            // eat them. Example: "{\fArial|b0;Hello}\PWorld" becomes "{\fArial|b0;Hello}\nWorld"
            // here, then "{Hello}\nWorld", then "Hello\nWorld".
            result = result.Replace("\\P", "\n");
            // Removes a backslash, one of the listed letters and everything up to and including
            // the next semicolon.
            result = Regex.Replace(result, @"\\[fFHWQTLA][^;]*;", "");
            // All braces are dropped, with no check of nesting or pairing.
            result = result.Replace("{", "").Replace("}", "");
            // Any backslash still left is removed together with the single character after it.
            result = Regex.Replace(result, @"\\.", "");

            return result.Trim();
        }

        /// <summary>
        /// Resolve a block INSERT into transformed child shapes.
        /// ACadSharp::Insert.Block.Entities gives the block's raw entity collection;
        /// we tessellate each child shape using the same ExtractShape path and
        /// apply the INSERT's scale + rotation + translation.
        /// </summary>
        private static void ResolveInsert(Insert insert, DwgData data, int depth = 0,
            Func<Vector2, Vector2> toParent = null)
        {
            // Recursion stops beyond ten nested levels; deeper inserts are dropped without a log.
            if (depth > 10) return;

            BlockRecord block = insert.Block;
            if (block == null) return;

            // Rotation is treated as radians; the trig values are computed once per insert and
            // captured by Place.
            float cos = (float)Math.Cos(insert.Rotation);
            float sin = (float)Math.Sin(insert.Rotation);
            float sx = (float)insert.XScale;
            float sy = (float)insert.YScale;
            float tx = (float)insert.InsertPoint.X;
            float ty = (float)insert.InsertPoint.Y;

            // The insert's own layer, used for children that have no layer.
            string layerName = insert.Layer?.Name ?? "(no layer)";

            foreach (Entity childEntity in block.Entities)
            {
                if (childEntity is Insert nested)
                {
                    // A nested block's points also go through this insert's transform (and its parents').
                    ResolveInsert(nested, data, depth + 1, Place);
                    continue;
                }

                // Children are tessellated in block coordinates, so dedup tolerance applies before
                // the insert's scale.
                DwgShape childShape = ExtractShape(childEntity, data.UnitsToMeters);
                if (childShape == null || childShape.Points.Count == 0) continue;

                for (int i = 0; i < childShape.Points.Count; i++)
                {
                    // Points are replaced in place with their drawing-space positions.
                    childShape.Points[i] = Place(childShape.Points[i]);
                }

                childShape.LayerName = childEntity.Layer?.Name ?? layerName;
                // Every child shape is tagged Insert whatever its own primitive type, so that type
                // is not kept.
                childShape.EntityType = DwgEntityType.Insert;
                childShape.Color = ResolveEntityColor(childEntity);

                data.Shapes.Add(childShape);
                // Only the overall bounds widen here, and FinalizeExtraction discards them
                // whenever a top-level shape exists.
                UpdateBounds(data, childShape.Points);
            }

            // Applies scale, then rotation about the block origin, then translation to the insert
            // point, then each enclosing insert's Place in turn. Example: an insert at (100,50)
            // with rotation π/2 and scale 2 maps (1,0) to (2,0), then (0,2), then (100,52).
            Vector2 Place(Vector2 p)
            {
                float scaledX = p.x * sx;
                float scaledY = p.y * sy;

                float rotX = scaledX * cos - scaledY * sin;
                float rotY = scaledX * sin + scaledY * cos;

                Vector2 placed = new Vector2(rotX + tx, rotY + ty);
                return toParent != null ? toParent(placed) : placed;
            }
        }

        // =========================================================================
        // Hatch Boundary Extraction
        // =========================================================================

        /// <summary>
        /// Walk a HATCH entity's boundary paths (Edges list) and tessellate the
        /// edges of each path into one closed DwgShape per path.
        /// </summary>
        private static List<DwgShape> ExtractHatchBoundaries(Hatch hatch)
        {
            List<DwgShape> shapes = new List<DwgShape>();

            foreach (Hatch.BoundaryPath path in hatch.Paths)
            {
                List<Vector2> pathPoints = new List<Vector2>();

                foreach (Hatch.BoundaryPath.Edge edge in path.Edges)
                {
                    if (edge is Hatch.BoundaryPath.Line lineEdge)
                    {
                        pathPoints.Add(new Vector2(
                            (float)lineEdge.Start.X,
                            (float)lineEdge.Start.Y));
                    }
                    else if (edge is Hatch.BoundaryPath.Arc arcEdge)
                    {
                        double start = arcEdge.StartAngle;
                        double angleRange = arcEdge.EndAngle - start;

                        if (arcEdge.CounterClockWise && angleRange < 0)
                            angleRange += Math.PI * 2;
                        if (!arcEdge.CounterClockWise && angleRange > 0)
                            angleRange -= Math.PI * 2;

                        double totalDeg = Math.Abs(angleRange) * (180.0 / Math.PI);
                        int segments = Math.Max(2, (int)Math.Ceiling(totalDeg / ArcDegreesPerSegment));

                        for (int i = 0; i <= segments; i++)
                        {
                            double t = (double)i / segments;
                            double angle = start + angleRange * t;
                            float x = (float)(arcEdge.Center.X + arcEdge.Radius * Math.Cos(angle));
                            float y = (float)(arcEdge.Center.Y + arcEdge.Radius * Math.Sin(angle));
                            pathPoints.Add(new Vector2(x, y));
                        }
                    }
                    else if (edge is Hatch.BoundaryPath.Polyline polyEdge)
                    {
                        foreach (var v in polyEdge.Vertices)
                        {
                            pathPoints.Add(new Vector2((float)v.X, (float)v.Y));
                        }
                    }
                }

                if (pathPoints.Count >= 2)
                {
                    pathPoints = DeduplicatePoints(pathPoints, DeduplicateToleranceMm);
                    shapes.Add(new DwgShape
                    {
                        Points = pathPoints,
                        IsClosed = true,
                        EntityType = DwgEntityType.Hatch
                    });
                }
            }

            return shapes;
        }

        // =========================================================================
        // Primitive Tessellation
        // =========================================================================

        private static DwgShape ExtractShape(Entity entity, float unitsToMeters)
        {
            // Converts the 1 mm tolerance into drawing units using the declared factor. Millimetre
            // drawings get 1.0, meter drawings 0.001 and inch drawings about 0.039.
            double tolerance = DeduplicateToleranceMm * 0.001 / unitsToMeters;

            if (entity is LwPolyline lwp)
            {
                // Closed if the flag is set, or if there are at least three vertices and the first
                // and last lie within tolerance of each other.
                bool isClosed = lwp.Flags.HasFlag(LwPolylineFlags.Closed)
                    || (lwp.Vertices.Count >= 3
                        && AreVerticesClosed(
                            lwp.Vertices[0].Location.X,
                            lwp.Vertices[0].Location.Y,
                            lwp.Vertices[lwp.Vertices.Count - 1].Location.X,
                            lwp.Vertices[lwp.Vertices.Count - 1].Location.Y, tolerance));

                // When closed by coincident endpoints, the closing segment has near-zero length,
                // and DeduplicatePoints then removes the repeated point.
                List<Vector2> pts = TessellateLwPolyline(lwp, isClosed);
                pts = DeduplicatePoints(pts, tolerance);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = isClosed,
                    EntityType = DwgEntityType.LwPolyline
                };
            }

            if (entity is Spline spline)
            {
                // For splines the coincident-end test uses control points, which need not lie on
                // the curve.
                bool isClosed = spline.Flags.HasFlag(SplineFlags.Closed)
                    || (spline.ControlPoints.Count >= 3
                        && AreVerticesClosed(
                            spline.ControlPoints[0].X,
                            spline.ControlPoints[0].Y,
                            spline.ControlPoints[spline.ControlPoints.Count - 1].X,
                            spline.ControlPoints[spline.ControlPoints.Count - 1].Y, tolerance));

                List<Vector2> pts = TessellateSpline(spline);
                pts = DeduplicatePoints(pts, tolerance);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = isClosed,
                    EntityType = DwgEntityType.Spline
                };
            }

            if (entity is Polyline2D poly2d)
            {
                bool isClosed = poly2d.Flags.HasFlag(PolylineFlags.ClosedPolylineOrClosedPolygonMeshInM)
                    || (poly2d.Vertices.Count >= 3
                        && AreVerticesClosed(
                            poly2d.Vertices[0].Location.X,
                            poly2d.Vertices[0].Location.Y,
                            poly2d.Vertices[poly2d.Vertices.Count - 1].Location.X,
                            poly2d.Vertices[poly2d.Vertices.Count - 1].Location.Y, tolerance));

                // Only vertex locations are read here; bulges on Polyline2D vertices do not
                // produce arcs.
                List<Vector2> pts = new List<Vector2>(poly2d.Vertices.Count);
                foreach (Vertex2D v in poly2d.Vertices)
                {
                    pts.Add(new Vector2((float)v.Location.X, (float)v.Location.Y));
                }

                pts = DeduplicatePoints(pts, tolerance);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = isClosed,
                    EntityType = DwgEntityType.Polyline2D
                };
            }

            if (entity is Polyline3D poly3d)
            {
                bool isClosed = poly3d.Flags.HasFlag(PolylineFlags.ClosedPolylineOrClosedPolygonMeshInM)
                    || (poly3d.Vertices.Count >= 3
                        && AreVerticesClosed(
                            poly3d.Vertices[0].Location.X,
                            poly3d.Vertices[0].Location.Y,
                            poly3d.Vertices[poly3d.Vertices.Count - 1].Location.X,
                            poly3d.Vertices[poly3d.Vertices.Count - 1].Location.Y, tolerance));

                // The Z of each vertex is dropped, projecting the polyline onto the XY plane.
                List<Vector2> pts = new List<Vector2>(poly3d.Vertices.Count);
                foreach (Vertex3D v in poly3d.Vertices)
                {
                    pts.Add(new Vector2((float)v.Location.X, (float)v.Location.Y));
                }

                pts = DeduplicatePoints(pts, tolerance);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = isClosed,
                    EntityType = DwgEntityType.Polyline3D
                };
            }

            if (entity is ACadSharp.Entities.Line lineEntity)
            {
                // Lines always keep exactly two points and are not deduplicated, so a zero-length
                // line yields two equal points.
                return new DwgShape
                {
                    Points = new List<Vector2>
                    {
                        new Vector2((float)lineEntity.StartPoint.X, (float)lineEntity.StartPoint.Y),
                        new Vector2((float)lineEntity.EndPoint.X, (float)lineEntity.EndPoint.Y)
                    },
                    IsClosed = false,
                    EntityType = DwgEntityType.Line
                };
            }

            if (entity is ACadSharp.Entities.Arc arc)
            {
                // Arc, circle and ellipse outputs are not passed through DeduplicatePoints.
                List<Vector2> pts = TessellateArcEntity(arc);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = false,
                    EntityType = DwgEntityType.Arc
                };
            }

            if (entity is ACadSharp.Entities.Circle circle)
            {
                // Circles are always closed, with 72 points and no repeated endpoint.
                List<Vector2> pts = TessellateCircle(circle);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = true,
                    EntityType = DwgEntityType.Circle
                };
            }

            if (entity is Ellipse ellipse)
            {
                // Same closure rule as TessellateEllipse: a sweep of zero or less gains 2π, so
                // equal start and end parameters mean a full, closed ellipse.
                double sweep = ellipse.EndParameter - ellipse.StartParameter;
                if (sweep <= 0) sweep += Math.PI * 2;
                bool isClosed = Math.Abs(sweep - Math.PI * 2) < 0.001;

                List<Vector2> pts = TessellateEllipse(ellipse);
                return new DwgShape
                {
                    Points = pts,
                    IsClosed = isClosed,
                    EntityType = DwgEntityType.Ellipse
                };
            }

            if (entity is ACadSharp.Entities.Point pt)
            {
                // A point becomes a one-point shape, which still counts toward bounds.
                return new DwgShape
                {
                    Points = new List<Vector2>
                    {
                        new Vector2((float)pt.Location.X, (float)pt.Location.Y)
                    },
                    IsClosed = false,
                    EntityType = DwgEntityType.Point
                };
            }

            // Any other entity type yields null, which both callers skip.
            return null;
        }

        /// <summary>
        /// Tessellate LwPolyline with bulge arc support.
        /// </summary>
        public static List<Vector2> TessellateLwPolyline(LwPolyline poly, bool isClosed)
        {
            List<Vector2> output = new List<Vector2>();
            List<LwPolyline.Vertex> verts = poly.Vertices;
            int count = verts.Count;

            if (count == 0) return output;

            // Open polylines have one segment fewer than vertices; closed ones add a segment from
            // the last vertex back to the first.
            int segCount = isClosed ? count : count - 1;

            for (int i = 0; i < segCount; i++)
            {
                LwPolyline.Vertex v0 = verts[i];
                // The modulo wraps only on the closing segment of a closed polyline.
                LwPolyline.Vertex v1 = verts[(i + 1) % count];

                Vector2 p0 = new Vector2((float)v0.Location.X, (float)v0.Location.Y);
                Vector2 p1 = new Vector2((float)v1.Location.X, (float)v1.Location.Y);

                // The bulge is read from the segment's starting vertex.
                double bulge = v0.Bulge;

                // Each segment emits its start point and then any arc interior points; its end
                // point comes from the next segment. An open, unbulged three-vertex polyline gives
                // v0 and v1 here and v2 below.
                output.Add(p0);

                if (Math.Abs(bulge) > 1e-6)
                {
                    TessellateArc(output, p0, p1, bulge);
                }
            }

            // Open polylines need their final vertex appended here. Closed ones end implicitly on
            // the first vertex.
            if (!isClosed && count > 0)
            {
                LwPolyline.Vertex last = verts[count - 1];
                output.Add(new Vector2((float)last.Location.X, (float)last.Location.Y));
            }

            return output;
        }

        /// <summary>
        /// Tessellate a bulge arc between two points.
        /// Bulge = tan(θ/4) where θ is the included angle.
        /// Positive bulge = counterclockwise (CCW). Negative = clockwise.
        /// </summary>
        public static void TessellateArc(
            List<Vector2> output,
            Vector2 p0,
            Vector2 p1,
            double bulge)
        {
            // Included angle θ = 4·atan(|bulge|): bulge 1 gives θ = π, a semicircle, and bulge
            // 0.414 gives about π/2.
            double theta = 4.0 * Math.Atan(Math.Abs(bulge));
            bool cw = bulge < 0;

            Vector2 chord = p1 - p0;
            float chordLength = chord.magnitude;

            // Coincident endpoints produce no arc points.
            if (chordLength < 1e-6f) return;

            Vector2 midPoint = (p0 + p1) * 0.5f;

            double halfTheta = theta / 2.0;
            // Radius from the half chord and half angle: for bulge 1 and chord 10, radius = 5 /
            // sin(π/2) = 5 and toCenter = 5·cos(π/2) = 0, so the centre is the chord midpoint.
            double radius = (chordLength / 2.0) / Math.Sin(halfTheta);
            double toCenter = radius * Math.Cos(halfTheta);

            Vector2 dirNorm = chord.normalized;
            // Left-hand normal of the chord. For θ above π the cosine is negative, so toCenter
            // moves the centre to the opposite side.
            Vector2 perp = new Vector2(-dirNorm.y, dirNorm.x);

            Vector2 center = cw
                ? midPoint - perp * (float)toCenter
                : midPoint + perp * (float)toCenter;

            double startAngle = Math.Atan2(p0.y - center.y, p0.x - center.x);

            double thetaDeg = theta * (180.0 / Math.PI);
            // The semicircle gives 36 segments, of which 35 interior points are added below.
            int segments = Math.Max(1, (int)Math.Ceiling(thetaDeg / ArcDegreesPerSegment));

            // The sweep is negative for clockwise arcs, so angles decrease from startAngle.
            double angleStep = cw ? -theta : theta;

            // Starts at 1 and stops before segments so that neither endpoint is emitted; the
            // caller adds both.
            for (int i = 1; i < segments; i++)
            {
                double t = (double)i / segments;
                double angle = startAngle + angleStep * t;

                float x = center.x + (float)(radius * Math.Cos(angle));
                float y = center.y + (float)(radius * Math.Sin(angle));
                output.Add(new Vector2(x, y));
            }
        }

        private static List<Vector2> TessellateArcEntity(ACadSharp.Entities.Arc arc)
        {
            // Angles are used as radians, measured counter-clockwise.
            double cx = arc.Center.X, cy = arc.Center.Y;
            double radius = arc.Radius;
            double start = arc.StartAngle;
            double angleRange = arc.EndAngle - start;
            // An end angle below the start wraps by 2π. Equal angles give a zero range and three
            // identical points.
            if (angleRange < 0) angleRange += Math.PI * 2;

            double totalDeg = angleRange * (180.0 / Math.PI);
            // A 90° arc gives 18 segments and 19 points, including both ends; there are never
            // fewer than two segments.
            int segments = Math.Max(2, (int)Math.Ceiling(totalDeg / ArcDegreesPerSegment));

            List<Vector2> pts = new List<Vector2>(segments + 1);
            for (int i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                double angle = start + angleRange * t;
                pts.Add(new Vector2(
                    (float)(cx + radius * Math.Cos(angle)),
                    (float)(cy + radius * Math.Sin(angle))));
            }

            return pts;
        }

        private static List<Vector2> TessellateCircle(ACadSharp.Entities.Circle circle)
        {
            double cx = circle.Center.X, cy = circle.Center.Y;
            double radius = circle.Radius;
            // With 5° steps this is 72; the floor of 8 only takes effect if the step constant
            // exceeds 45°.
            int segments = Math.Max(8, (int)Math.Ceiling(360f / ArcDegreesPerSegment));

            List<Vector2> pts = new List<Vector2>(segments);
            // Runs from angle 0 and stops before 2π, so the first point is not repeated.
            for (int i = 0; i < segments; i++)
            {
                double angle = 2 * Math.PI * i / segments;
                pts.Add(new Vector2(
                    (float)(cx + radius * Math.Cos(angle)),
                    (float)(cy + radius * Math.Sin(angle))));
            }

            return pts;
        }

        private static List<Vector2> TessellateEllipse(Ellipse ellipse)
        {
            double start = ellipse.StartParameter;
            double sweep = ellipse.EndParameter - start;
            if (sweep <= 0) sweep += Math.PI * 2;
            bool isClosed = Math.Abs(sweep - Math.PI * 2) < 0.001;

            double cx = ellipse.Center.X, cy = ellipse.Center.Y;
            // The major-axis endpoint is used as an offset from the centre: its length is the
            // major radius and its direction the rotation.
            double majorX = ellipse.MajorAxisEndPoint.X;
            double majorY = ellipse.MajorAxisEndPoint.Y;

            double majorRadius = Math.Sqrt(majorX * majorX + majorY * majorY);
            double minorRadius = majorRadius * ellipse.RadiusRatio;

            double rotation = Math.Atan2(majorY, majorX);

            double totalDeg = sweep * (180.0 / Math.PI);
            int segments = Math.Max(2, (int)Math.Ceiling(totalDeg / ArcDegreesPerSegment));

            // A closed ellipse skips the last sample, which would repeat the first. A full sweep
            // gives 72 segments, numPoints 71 and 72 points; a half ellipse gives 36 segments and
            // 37 points.
            int numPoints = isClosed ? segments - 1 : segments;
            List<Vector2> pts = new List<Vector2>(numPoints + 1);

            double cosRot = Math.Cos(rotation);
            double sinRot = Math.Sin(rotation);

            for (int i = 0; i <= numPoints; i++)
            {
                // t divides by segments, not numPoints, so spacing stays equal whether or not the
                // end is skipped.
                double t = (double)i / segments;
                double angle = start + sweep * t;

                // The angle is the parametric angle, not the polar angle, so points are spaced
                // evenly in parameter.
                double localX = majorRadius * Math.Cos(angle);
                double localY = minorRadius * Math.Sin(angle);

                float finalX = (float)(cx + localX * cosRot - localY * sinRot);
                float finalY = (float)(cy + localX * sinRot + localY * cosRot);

                pts.Add(new Vector2(finalX, finalY));
            }

            return pts;
        }

        /// <summary>
        /// Tessellate a Spline (NURBS/B-spline) using ACadSharp's ControlPoints and Knots.
        /// Uses De Boor's algorithm to evaluate the B-spline at fine-grained parameter values.
        /// Falls back to control point polyline on any math failure.
        /// </summary>
        public static List<Vector2> TessellateSpline(Spline spline)
        {
            // Only X and Y of the control points are read; no weights are read.
            int controlPointCount = spline.ControlPoints.Count;
            int degree = spline.Degree;

            double[] cpx = new double[controlPointCount];
            double[] cpy = new double[controlPointCount];
            for (int i = 0; i < controlPointCount; i++)
            {
                cpx[i] = spline.ControlPoints[i].X;
                cpy[i] = spline.ControlPoints[i].Y;
            }

            IList<double> knots = spline.Knots;
            int knotCount = knots.Count;

            if (controlPointCount < 2 || knotCount == 0)
            {
                Debug.LogWarning("[DwgParser] Spline has insufficient data, using control points as fallback");
                return SplineControlPointsFallback(cpx, cpy, controlPointCount);
            }

            // A clamped spline of degree p with n control points needs n+p+1 knots; 4 control
            // points at degree 3 need 8.
            int expectedKnots = controlPointCount + degree + 1;
            if (knotCount < expectedKnots)
            {
                Debug.LogWarning($"[DwgParser] Spline knot vector too short " +
                    $"({knotCount} < {expectedKnots}), using control points as fallback");
                return SplineControlPointsFallback(cpx, cpy, controlPointCount);
            }

            // The valid domain runs from knot index degree to knot index n. With knots
            // 0,0,0,0,1,1,1,1 and n = 4, that is 0 to 1.
            double uStart = knots[degree];
            double uEnd = knots[controlPointCount];
            if (uEnd - uStart < 1e-10)
            {
                Debug.LogWarning("[DwgParser] Spline parameter range is zero, using control points as fallback");
                return SplineControlPointsFallback(cpx, cpy, controlPointCount);
            }

            // At least 64 segments, more for dense splines: 10 control points give 64, and 50 give
            // 100 segments and 101 points.
            int numSegments = Math.Max(controlPointCount * 2, 64);
            double step = (uEnd - uStart) / numSegments;

            try
            {
                List<Vector2> pts = new List<Vector2>(numSegments + 1);
                for (int i = 0; i <= numSegments; i++)
                {
                    // The last sample lands on uEnd up to rounding; the default span in
                    // EvaluateBSpline covers that endpoint.
                    double u = uStart + i * step;
                    var (x, y) = EvaluateBSpline(cpx, cpy, knots, knotCount, degree, controlPointCount, u);
                    pts.Add(new Vector2((float)x, (float)y));
                }
                return pts;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[DwgParser] Spline tessellation failed ({e.Message}), using control points as fallback");
                return SplineControlPointsFallback(cpx, cpy, controlPointCount);
            }
        }

        private static (double x, double y) EvaluateBSpline(
            double[] cpx, double[] cpy,
            IList<double> knots, int knotCount,
            int degree, int n,
            double t)
        {
            // Defaults to the last span so that t equal to uEnd, which fits no half-open interval,
            // still evaluates.
            int span = n - 1;
            // Finds i with knots[i] ≤ t < knots[i+1], searching only spans inside the valid
            // domain.
            for (int i = degree; i < n && i + 1 < knotCount; i++)
            {
                if (t >= knots[i] && t < knots[i + 1])
                {
                    span = i;
                    break;
                }
            }

            double[] dx = new double[degree + 1];
            double[] dy = new double[degree + 1];
            for (int j = 0; j <= degree; j++)
            {
                // Gathers the degree+1 control points that influence this span; the modulo keeps
                // indices in range.
                int idx = (span - degree + j) % n;
                if (idx < 0) idx += n;
                dx[j] = cpx[idx];
                dy[j] = cpy[idx];
            }

            // De Boor's triangular scheme: each pass blends neighbouring points by alpha, and
            // after degree passes dx[degree] and dy[degree] hold the curve point.
            for (int r = 1; r <= degree; r++)
            {
                // j runs downward so dx[j-1] still holds the previous pass's value when dx[j] is
                // overwritten.
                for (int j = degree; j >= r; j--)
                {
                    int ki = span - degree + j;
                    int ki2 = ki + degree - r + 1;
                    if (ki < 0 || ki >= knotCount || ki2 >= knotCount)
                        continue;
                    double denom = knots[ki2] - knots[ki];
                    // A zero-length knot interval leaves the point unchanged instead of dividing
                    // by zero.
                    if (Math.Abs(denom) < 1e-14) continue;
                    double alpha = (t - knots[ki]) / denom;
                    dx[j] = (1.0 - alpha) * dx[j - 1] + alpha * dx[j];
                    dy[j] = (1.0 - alpha) * dy[j - 1] + alpha * dy[j];
                }
            }

            return (dx[degree], dy[degree]);
        }

        private static List<Vector2> SplineControlPointsFallback(
            double[] cpx, double[] cpy, int n)
        {
            // The control polygon itself is returned as the curve approximation.
            List<Vector2> pts = new List<Vector2>(n);
            for (int i = 0; i < n; i++)
            {
                pts.Add(new Vector2((float)cpx[i], (float)cpy[i]));
            }
            return pts;
        }

        // =========================================================================
        // Shape Aggregation
        // =========================================================================

        private static bool AreVerticesClosed(
            double x0, double y0,
            double xn, double yn,
            double tolerance)
        {
            double dx = xn - x0;
            double dy = yn - y0;
            // Inclusive test: endpoints exactly tolerance apart still count as closed.
            return Math.Sqrt(dx * dx + dy * dy) <= tolerance;
        }

        public static List<Vector2> DeduplicatePoints(List<Vector2> points, double tolerance)
        {
            // An empty list is returned as the same instance; otherwise a new list is built.
            if (points.Count == 0) return points;

            float tol = (float)tolerance;
            // The first point is always kept.
            List<Vector2> deduped = new List<Vector2> { points[0] };

            for (int i = 1; i < points.Count; i++)
            {
                // Each point is compared with the last point kept, not the previous input point,
                // so a chain of tiny steps is thinned until the gap exceeds tol. With tol 1, x
                // values 0, 0.6, 1.2, 1.8 keep only 0 and 1.2.
                float dist = Vector2.Distance(points[i], deduped[deduped.Count - 1]);
                if (dist > tol)
                    deduped.Add(points[i]);
            }

            // The last point is dropped if it lies within tol of the first, for open and closed
            // input alike, so closed shapes store no repeated closing point.
            if (deduped.Count > 1)
            {
                float closureDist = Vector2.Distance(deduped[deduped.Count - 1], deduped[0]);
                if (closureDist <= tol)
                    deduped.RemoveAt(deduped.Count - 1);
            }

            return deduped;
        }
    }
}
