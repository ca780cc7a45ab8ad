/*
 * Renders a project report as A4 PDF bytes with PdfSharp. `Build` passes a running vertical
 * position, in points from the page top, through the header, project fields, an optional
 * screenshot, a products table and a ground-area table, and each step returns the new position.
 * The table sections call `EnsureSpace`, which can dispose the current graphics and start a new
 * page. For that reason `page` and `gfx` are passed by `ref`, so later steps draw on the new page.
 * Footers are drawn in a final pass over all pages, once the total page count is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using UIOverhaul.Units;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Generates the Playground Layout Report using PdfSharp (runtime-safe, no Unity APIs).
    /// Blue headings, light table headers, grid borders, styled totals.
    /// </summary>
    public static class PdfReportBuilder
    {
        // Blue brand color: RGB(0, 100, 180)
        private static readonly XColor BrandBlue = XColor.FromArgb(0, 100, 180);
        /// <summary>
        /// Background for table header rows and the area total row.
        /// </summary>
        private static readonly XColor HeaderBg = XColor.FromArgb(240, 245, 250);
        /// <summary>
        /// Shading for every second data row in both tables.
        /// </summary>
        private static readonly XColor AltRowBg = XColor.FromArgb(248, 248, 248);
        private static readonly XColor BorderColor = XColor.FromArgb(200, 200, 200);

        /// <summary>
        /// All layout values are PDF points. On A4 (about 595 × 842 pt), the left and right margins
        /// leave a content width of 515 pt.
        /// </summary>
        private const double MarginLeft = 40;
        private const double MarginRight = 40;
        private const double MarginTop = 40;
        /// <summary>
        /// Rows must end 50 pt above the page bottom, which leaves room for the footer drawn at 30
        /// pt from the bottom.
        /// </summary>
        private const double MarginBottom = 50;
        private const double LineSpacing = 16;

        /// <summary>
        /// `PdfFontResolver.EnsureRegistered` is called before any `XFont` is created. When
        /// `UserName` is null, the document author falls back to a fixed name.
        /// </summary>
        public static byte[] Build(ExportData data)
        {
            PdfFontResolver.EnsureRegistered();

            var doc = new PdfDocument();
            doc.Info.Title = data.ProjectName + " — Layout Report";
            doc.Info.Author = data.UserName ?? "CyviZa";
            doc.Info.Creator = "CyviZa Configurator";

            var page = doc.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            var gfx = XGraphics.FromPdfPage(page);

            double contentWidth = page.Width.Point - MarginLeft - MarginRight;
            double yPos = MarginTop;

            // The header, project fields and screenshot are drawn without page-break checks, so
            // they always land on the first page.
            yPos = DrawHeader(gfx, page, data, contentWidth, yPos);
            yPos = DrawProjectInfo(gfx, data, contentWidth, yPos);
            yPos = DrawScreenshot(gfx, page, data.ScreenshotPng, contentWidth, ref yPos);
            yPos = DrawProductTable(doc, ref page, ref gfx, data, contentWidth, yPos);
            yPos = DrawAreaTable(doc, ref page, ref gfx, data, contentWidth, yPos);

            // By this point `gfx` belongs to the last page created. It is disposed before
            // `DrawFooters` opens its own graphics on each page.
            gfx.Dispose();

            DrawFooters(doc, data.Date);

            using (var ms = new MemoryStream())
            {
                // Passing `false` keeps the stream open so `ToArray` can read the finished bytes.
                doc.Save(ms, false);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The logo is drawn 36 pt tall with its width scaled by the aspect ratio, so a 200 × 100
        /// px logo becomes 72 × 36 pt. The title is centred with its baseline at yPos + 24, and the
        /// date is right-aligned at yPos + 16. The blue rule sits at yPos + 44, and the method
        /// returns yPos + 60.
        /// </summary>
        private static double DrawHeader(XGraphics gfx, PdfPage page, ExportData data, double contentWidth, double yPos)
        {
            var titleFont = new XFont("Arial", 18, XFontStyleEx.Bold);
            var dateFont = new XFont("Arial", 9, XFontStyleEx.Regular);

            if (data.LogoPng != null && data.LogoPng.Length > 0)
            {
                // A logo that fails to decode or draw is skipped, and the rest of the header still
                // renders.
                try
                {
                    var msLogo = new MemoryStream();
                    msLogo.Write(data.LogoPng, 0, data.LogoPng.Length);
                    msLogo.Position = 0;
                    var logoImg = XImage.FromStream(msLogo);
                    double logoH = 36;
                    double logoW = logoImg.PixelWidth * (logoH / logoImg.PixelHeight);
                    gfx.DrawImage(logoImg, MarginLeft, yPos, logoW, logoH);
                }
                catch { }
            }

            var title = "Playground Layout Report";
            var titleSize = gfx.MeasureString(title, titleFont);
            double titleX = MarginLeft + (contentWidth - titleSize.Width) / 2;
            var titlePosition = new XPoint(titleX, yPos + 24);
            gfx.DrawString(title, titleFont, new XSolidBrush(BrandBlue), titlePosition);

            // Date aligned to right
            var dateStr = data.Date.ToString("dd MMM yyyy");
            var dateSize = gfx.MeasureString(dateStr, dateFont);
            gfx.DrawString(dateStr, dateFont, XBrushes.Gray,
                new XPoint(MarginLeft + contentWidth - dateSize.Width, yPos + LineSpacing));

            // Horizontal rule
            yPos += 44;
            gfx.DrawLine(new XPen(BrandBlue, 1.5), MarginLeft, yPos, MarginLeft + contentWidth, yPos);
            yPos += LineSpacing;
            return yPos;
        }

        /// <summary>
        /// The local `DrawField` moves the captured `yPos` down only when a value is drawn, so
        /// empty fields leave no blank line. Values start 90 pt to the right of their labels.
        /// </summary>
        private static double DrawProjectInfo(XGraphics gfx, ExportData data, double contentWidth, double yPos)
        {
            var labelFont = new XFont("Arial", 9, XFontStyleEx.Bold);
            var valueFont = new XFont("Arial", 9, XFontStyleEx.Regular);

            void DrawField(string label, string value)
            {
                if (string.IsNullOrEmpty(value)) return;
                gfx.DrawString(label, labelFont, XBrushes.DarkGray, new XPoint(MarginLeft, yPos));
                gfx.DrawString(value, valueFont, XBrushes.Black, new XPoint(MarginLeft + 90, yPos));
                yPos += LineSpacing;
            }

            DrawField("Project:", data.ProjectName);
            DrawField("Date:", data.Date.ToString("dd.MM.yyyy HH:mm"));
            DrawField("Prepared by:", data.UserName);
            DrawField("Firm:", data.UserFirm);
            // Phone and email are joined by " | ". When both are empty the result is null, and the
            // Contact row is omitted.
            DrawField("Contact:", JoinNonEmpty(" | ", data.UserPhone, data.UserEmail));

            yPos += 8;
            return yPos;
        }

        /// <summary>
        /// The image first takes the full content width. If its height exceeds the space left minus
        /// 20 pt, it is shrunk with the aspect ratio kept and then centred. Example: a 1000 × 2000
        /// px image at yPos 200 has 592 pt available and would be 1030 pt tall. It is cut to 572 pt
        /// tall, 286 pt wide, at x = 154.5. Decode and draw errors propagate out of `Build`.
        /// </summary>
        private static double DrawScreenshot(XGraphics gfx, PdfPage page, byte[] jpegBytes, double contentWidth, ref double yPos)
        {
            // With no image, nothing is drawn and no gap is added.
            if (jpegBytes == null || jpegBytes.Length == 0) return yPos;

            try
            {
                var ms = new MemoryStream();
                ms.Write(jpegBytes, 0, jpegBytes.Length);
                ms.Position = 0;
                var image = XImage.FromStream(ms);

                double aspectRatio = (double)image.PixelWidth / image.PixelHeight;
                double imgWidth = contentWidth;
                double imgHeight = imgWidth / aspectRatio;

                double availableHeight = page.Height.Point - MarginBottom - yPos;
                if (imgHeight > availableHeight - 20)
                {
                    imgHeight = availableHeight - 20;
                    imgWidth = imgHeight * aspectRatio;
                }

                double imgX = MarginLeft + (contentWidth - imgWidth) / 2;

                gfx.DrawImage(image, imgX, yPos, imgWidth, imgHeight);

                gfx.DrawRectangle(new XPen(BorderColor, 0.5), imgX, yPos, imgWidth, imgHeight);

                yPos += imgHeight + LineSpacing;
            }
            catch (Exception)
            {
                throw;
            }

            return yPos;
        }

        /// <summary>
        /// The 80 pt check keeps the section title from being stranded at the bottom of a page
        /// without its table. Rows are 22 pt tall with text baselines 15 pt below the row top.
        /// After a page break, rows continue without a repeated header.
        /// </summary>
        private static double DrawProductTable(PdfDocument doc, ref PdfPage page, ref XGraphics gfx,
            ExportData data, double contentWidth, double yPos)
        {
            var sectionFont = new XFont("Arial", 12, XFontStyleEx.Bold);
            var headerFont = new XFont("Arial", 9, XFontStyleEx.Bold);
            var cellFont = new XFont("Arial", 9, XFontStyleEx.Regular);

            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 80);

            gfx.DrawString("Products", sectionFont, new XSolidBrush(BrandBlue), new XPoint(MarginLeft, yPos));
            yPos += 20;

            if (data.Products == null || data.Products.Count == 0)
            {
                gfx.DrawString("No products placed.", cellFont, XBrushes.Gray, new XPoint(MarginLeft, yPos));
                yPos += 24;
                return yPos;
            }

            double col1Width = contentWidth * 0.75;
            double col2Width = contentWidth * 0.25;

            DrawTableHeaderRow(gfx, yPos, 22,
                new[] { (MarginLeft, col1Width, "Product Code"), (MarginLeft + col1Width, col2Width, "Quantity") });
            yPos += 22;

            // The pairs are copied into a new list, so sorting does not touch `data.Products`.
            var sortedProducts = new List<KeyValuePair<string, int>>(data.Products);
            // Ordinal comparison sorts by character code, so uppercase codes come before lowercase
            // ones.
            sortedProducts.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.Ordinal));

            var rowIndex = 0;
            foreach (var kv in sortedProducts)
            {
                yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);
                // The second, fourth and later rows are shaded, and the count continues across
                // page breaks.
                if (rowIndex % 2 == 1)
                    gfx.DrawRectangle(new XSolidBrush(AltRowBg), MarginLeft, yPos, contentWidth, 22);

                gfx.DrawString(kv.Key, cellFont, XBrushes.Black, new XPoint(MarginLeft + 6, yPos + 15));
                gfx.DrawString(kv.Value.ToString(), cellFont, XBrushes.Black,
                    new XPoint(MarginLeft + col1Width + 6, yPos + 15));
                gfx.DrawLine(new XPen(BorderColor, 0.3), MarginLeft, yPos + 22, MarginLeft + contentWidth, yPos + 22);

                yPos += 22;
                rowIndex++;
            }

            yPos += LineSpacing;
            return yPos;
        }

        /// <summary>
        /// Material names come from `MaterialDisplayNames` by index, matched with
        /// `AreaSummary.Materials`. Any index past the end of the names falls back to the
        /// material's `ToString()`. The columns are 50/30/20 % of content width, which is about
        /// 257.5, 154.5 and 103 pt on A4.
        /// </summary>
        private static double DrawAreaTable(PdfDocument doc, ref PdfPage page, ref XGraphics gfx,
            ExportData data, double contentWidth, double yPos)
        {
            var sectionFont = new XFont("Arial", 12, XFontStyleEx.Bold);
            var headerFont = new XFont("Arial", 9, XFontStyleEx.Bold);
            var cellFont = new XFont("Arial", 9, XFontStyleEx.Regular);
            var totalFont = new XFont("Arial", 10, XFontStyleEx.Bold);

            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 80);

            gfx.DrawString("Ground Areas", sectionFont, new XSolidBrush(BrandBlue), new XPoint(MarginLeft, yPos));
            yPos += 20;

            var areaResults = data.AreaSummary.Materials;
            if (areaResults == null || areaResults.Length == 0)
            {
                gfx.DrawString("No areas defined.", cellFont, XBrushes.Gray, new XPoint(MarginLeft, yPos));
                yPos += 24;
                return yPos;
            }

            double col1Width = contentWidth * 0.50;
            double col2Width = contentWidth * 0.30;
            double col3Width = contentWidth * 0.20;

            DrawTableHeaderRow(gfx, yPos, 22,
                new[] { (MarginLeft, col1Width, "Material"),
                        (MarginLeft + col1Width, col2Width, $"Net Area ({UnitsManager.AreaUnitLabel})"),
                        (MarginLeft + col1Width + col2Width, col3Width, "Count") });
            yPos += 22;

            // A null names array is treated as empty, so every row uses the fallback name.
            var displayNames = data.MaterialDisplayNames ?? Array.Empty<string>();
            for (int i = 0; i < areaResults.Length; i++)
            {
                yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);
                if (i % 2 == 1)
                    gfx.DrawRectangle(new XSolidBrush(AltRowBg), MarginLeft, yPos, contentWidth, 22);

                var materialName = i < displayNames.Length ? displayNames[i] : areaResults[i].Material.ToString();
                gfx.DrawString(materialName, cellFont, XBrushes.Black, new XPoint(MarginLeft + 6, yPos + 15));
                gfx.DrawString(
                    UnitsManager.FormatAreaValue(areaResults[i].NetArea),
                    cellFont, XBrushes.Black, new XPoint(MarginLeft + col1Width + 6, yPos + 15));
                gfx.DrawString(
                    areaResults[i].Count.ToString(), cellFont, XBrushes.Black,
                    new XPoint(MarginLeft + col1Width + col2Width + 6, yPos + 15));
                gfx.DrawLine(new XPen(BorderColor, 0.3), MarginLeft, yPos + 22, MarginLeft + contentWidth, yPos + 22);

                yPos += 22;
            }

            // Total row — always fits: check before drawing
            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);
            // The total is shown in the Net Area column, and the Count cell is left empty.
            gfx.DrawRectangle(new XSolidBrush(HeaderBg), MarginLeft, yPos, contentWidth, 22);
            gfx.DrawString("Total", totalFont, XBrushes.Black, new XPoint(MarginLeft + 6, yPos + 15));
            gfx.DrawString(
                UnitsManager.FormatArea(data.AreaSummary.TotalNetArea),
                totalFont, XBrushes.Black, new XPoint(MarginLeft + col1Width + 6, yPos + 15));
            yPos += 22 + LineSpacing;

            return yPos;
        }

        /// <summary>
        /// This runs after every page exists so "Page i of N" is correct. On A4 the text baseline
        /// is at 812 pt with a rule 8 pt above it; the page number is centred and the generation
        /// time is right-aligned.
        /// </summary>
        private static void DrawFooters(PdfDocument doc, DateTime date)
        {
            var footerFont = new XFont("Arial", 8, XFontStyleEx.Regular);
            var pageCount = doc.PageCount;

            for (var i = 0; i < pageCount; i++)
            {
                var p = doc.Pages[i];
                using (var g = XGraphics.FromPdfPage(p))
                {
                    double y = p.Height.Point - 30;
                    double w = p.Width.Point - MarginLeft - MarginRight;

                    var pageText = $"Page {i + 1} of {pageCount}";
                    var textSize = g.MeasureString(pageText, footerFont);
                    g.DrawString(pageText, footerFont, XBrushes.Gray,
                        new XPoint(MarginLeft + (w - textSize.Width) / 2, y));

                    var generated = $"Generated {date:dd.MM.yyyy HH:mm}";
                    var genSize = g.MeasureString(generated, footerFont);
                    g.DrawString(generated, footerFont, XBrushes.Gray,
                        new XPoint(MarginLeft + w - genSize.Width, y));

                    g.DrawLine(new XPen(BorderColor, 0.5),
                        MarginLeft, y - 8, MarginLeft + w, y - 8);
                }
            }
        }

        /// <summary>
        /// Space fits when yPos + needed ≤ page height − 50, which is 792 pt on A4. Example: yPos
        /// 780 and needed 22 give 802, which does not fit. The old graphics are disposed, a new A4
        /// page is added, and drawing resumes at 40. Callers must use both the returned position
        /// and the updated `gfx`.
        /// </summary>
        private static double EnsureSpace(PdfDocument doc, ref PdfPage page, ref XGraphics gfx, double yPos, double needed)
        {
            if (yPos + needed <= page.Height.Point - MarginBottom)
                return yPos;

            gfx.Dispose();
            page = doc.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            gfx = XGraphics.FromPdfPage(page);
            return MarginTop;
        }

        /// <summary>
        /// Needs at least one column, because the background and the bottom rule start at the first
        /// column's x. Both span the summed column widths.
        /// </summary>
        private static void DrawTableHeaderRow(XGraphics gfx, double yPos, double rowHeight, params (double x, double width, string text)[] columns)
        {
            var headerFont = new XFont("Arial", 9, XFontStyleEx.Bold);

            double totalWidth = 0;
            foreach (var col in columns)
                totalWidth += col.width;

            gfx.DrawRectangle(new XSolidBrush(HeaderBg), columns[0].x, yPos, totalWidth, rowHeight);

            foreach (var col in columns)
                gfx.DrawString(col.text, headerFont, new XSolidBrush(BrandBlue),
                    new XPoint(col.x + 6, yPos + 15));

            gfx.DrawLine(new XPen(BrandBlue, 0.8),
                columns[0].x, yPos + rowHeight,
                columns[0].x + totalWidth, yPos + rowHeight);
        }

        /// <summary>
        /// Null and empty parts are dropped. For example, ("123", "") gives "123". When every part
        /// is empty the result is null rather than an empty string.
        /// </summary>
        private static string JoinNonEmpty(string separator, params string[] parts)
        {
            var list = new List<string>();
            foreach (var p in parts)
            {
                if (!string.IsNullOrEmpty(p)) list.Add(p);
            }
            return list.Count > 0 ? string.Join(separator, list) : null;
        }
    }
}
