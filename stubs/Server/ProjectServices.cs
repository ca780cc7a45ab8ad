// Stand-in for the older app's project service at rest-service.example (each user's projects: their JSON and
// thumbnail blobs stored and served, listed and deleted; the PDF made from a project; mail written to outbox/ in the
// state folder) and the map service at maps.googleapis.com (geocoding from the gazetteer in data/gazetteer.json,
// static map images of the asked size drawn from the map position).
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using StbImageSharp;
using StbImageWriteSharp;

namespace StandInServer
{
    public sealed class Place
    {
        public string formatted_address;
        public double lat, lng;
        public List<string> names = new List<string>();
    }

    public sealed class ProjectServices
    {
        private const string RestHost = "rest-service.example", MapsHost = "maps.googleapis.com";
        private const int MaxMapSide = 4096;
        private readonly string _blobs, _outbox;
        private readonly List<Place> _places;
        private int _mails;

        private ProjectServices(string dataDir, string stateDir)
        {
            _places = JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(Path.Combine(dataDir, "gazetteer.json")), ServerApp.Json);
            _blobs = Path.Combine(stateDir, "blobs");
            _outbox = Path.Combine(stateDir, "outbox");
        }

        public static void Map(WebApplication app, string dataDir, string stateDir)
        {
            var s = new ProjectServices(dataDir, stateDir);
            app.MapPost("/blobs/upload", (Func<HttpContext, Task<IResult>>)(ctx => s.Rest(ctx, user => s.UploadProject(ctx, user))));
            app.MapPost("/blobs/images/upload", (Func<HttpContext, Task<IResult>>)(ctx => s.Rest(ctx, user => s.UploadImage(ctx, user))));
            app.MapGet("/blobs/images/download/{file}", (HttpContext ctx, string file) => s.Rest(ctx, user => Task.FromResult(s.Download(user, "images", file))));
            app.MapGet("/blobs/download/{file}", (HttpContext ctx, string file) => s.Rest(ctx, user => Task.FromResult(s.Download(user, "projects", file))));
            app.MapGet("/blobs/list", (Func<HttpContext, Task<IResult>>)(ctx => s.Rest(ctx, user => Task.FromResult(s.List(user)))));
            app.MapDelete("/blobs/delete/{files}", (HttpContext ctx, string files) => s.Rest(ctx, user => Task.FromResult(s.Delete(user, files))));
            app.MapPost("/pdf-exporter/download", (Func<HttpContext, Task<IResult>>)(ctx => s.Rest(ctx, user => s.Pdf(ctx, user))));
            app.MapPost("/sendmail", (Func<HttpContext, Task<IResult>>)(ctx => s.Rest(ctx, user => s.Mail(ctx, user))));
            app.MapGet("/maps/api/geocode/json", (HttpContext ctx) => s.Maps(ctx, () => s.Geocode(ctx.Request.Query)));
            app.MapGet("/maps/api/staticmap", (HttpContext ctx) => s.Maps(ctx, () => s.StaticMap(ctx.Request.Query)));
        }

        private static bool From(HttpContext ctx, string host)
        {
            string named = ctx.Request.Headers["X-Original-Host"];
            return string.IsNullOrEmpty(named) || string.Equals(named, host, StringComparison.OrdinalIgnoreCase);
        }

        private static IResult NotFound(HttpContext ctx) => Results.Json(
            new { message = $"Not found: {ctx.Request.Method} {ServerApp.OriginalHost(ctx)}{ctx.Request.Path}" }, statusCode: 404);

        private static IResult Error(string message, int status) => Results.Json(new { message }, statusCode: status);

        // Every project call names its user in the user_id header; each user's blobs live in a folder of their own.
        private async Task<IResult> Rest(HttpContext ctx, Func<string, Task<IResult>> answer)
        {
            if (!From(ctx, RestHost)) return NotFound(ctx);
            string user = ctx.Request.Headers["user_id"].ToString().Trim();
            if (user.Length == 0) return Error("The user_id header is required.", 401);
            return await answer(Regex.Replace(user, "[^A-Za-z0-9_-]", "_"));
        }

        private static async Task<JsonObject> Body(HttpContext ctx)
        {
            try
            {
                return JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Text(JsonObject o, string key) => o?[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;

        // A blob name is one file name: no folders.
        private static bool ValidName(string name) => !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(new[] { '/', '\\' }) < 0 && name != "." && name != "..";

        private string Folder(string user, string kind)
        {
            string dir = Path.Combine(_blobs, user, kind);
            Directory.CreateDirectory(dir);
            return dir;
        }

        // POST /blobs/upload {SessionTicket, filename: "<name>-<date>.json", content: {project}}: the content is the blob.
        private async Task<IResult> UploadProject(HttpContext ctx, string user)
        {
            JsonObject body = await Body(ctx);
            string name = Text(body, "filename");
            if (!ValidName(name) || !name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                return Error("filename must be a .json file name.", 400);
            if (body["content"] is not JsonObject content || content["project"] is not JsonObject)
                return Error("content.project is required.", 400);
            await File.WriteAllTextAsync(Path.Combine(Folder(user, "projects"), name), content.ToJsonString(ServerApp.Json));
            return Results.Json(new { message = "Uploaded", name = user + "/" + name });
        }

        // POST /blobs/images/upload {SessionTicket, filename, content: base64 of a JPEG or PNG}.
        private async Task<IResult> UploadImage(HttpContext ctx, string user)
        {
            JsonObject body = await Body(ctx);
            string name = Text(body, "filename");
            if (!ValidName(name)) return Error("filename is required.", 400);
            byte[] image;
            try
            {
                image = Convert.FromBase64String(Text(body, "content") ?? "");
            }
            catch (FormatException)
            {
                return Error("content must be base64.", 400);
            }
            if (ImageType(image) == null) return Error("content must be a JPEG or PNG image.", 400);
            await File.WriteAllBytesAsync(Path.Combine(Folder(user, "images"), name), image);
            return Results.Json(new { message = "Uploaded", name = user + "/" + name });
        }

        private static string ImageType(byte[] b)
            => b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 ? "image/jpeg"
               : b.Length > 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G' ? "image/png" : null;

        private IResult Download(string user, string kind, string file)
        {
            string path = Path.Combine(Folder(user, kind), file ?? "");
            if (!ValidName(file) || !File.Exists(path)) return Error("Blob not found.", 404);
            byte[] bytes = File.ReadAllBytes(path);
            return Results.Bytes(bytes, kind == "images" ? ImageType(bytes) ?? "application/octet-stream" : "application/json");
        }

        // GET /blobs/list: the user's project blobs as "<user>/<file name>", oldest first.
        private IResult List(string user)
        {
            var files = new DirectoryInfo(Folder(user, "projects")).GetFiles("*.json").OrderBy(f => f.LastWriteTimeUtc).Select(f => user + "/" + f.Name);
            return Results.Json(files.ToList());
        }

        // DELETE /blobs/delete/<name>.json,<id>.png: each named blob of the user (project JSON or image) is removed.
        private IResult Delete(string user, string files)
        {
            var deleted = new List<string>();
            foreach (string name in (files ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string path = Path.Combine(Folder(user, name.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "projects" : "images"), name);
                if (ValidName(name) && File.Exists(path))
                {
                    File.Delete(path);
                    deleted.Add(name);
                }
            }
            return deleted.Count == 0 ? Error("No such blob.", 404) : Results.Json(new { message = "Deleted", deleted });
        }

        // POST /pdf-exporter/download {projectDetails, productsUsed, projectAreas, projectImageByte, projectScreenshotsData}.
        private async Task<IResult> Pdf(HttpContext ctx, string user)
        {
            JsonObject body = await Body(ctx);
            if (Text(body, "projectDetails") is not { Length: > 0 }) return Error("projectDetails is required.", 400);
            return Results.Bytes(Report(body, Text(body, "projectImageByte")), "application/pdf");
        }

        // POST /sendmail {fileName, projectData, notes, projectDetails, productsUsed, projectAreas, projectImageData,
        // projectScreenshotsData}: a MIME message to the sales office in outbox/, with the project JSON and its PDF.
        private async Task<IResult> Mail(HttpContext ctx, string user)
        {
            JsonObject body = await Body(ctx);
            string file = Text(body, "fileName"), notes = Text(body, "notes") ?? "";
            if (body?["projectData"] is not JsonObject project || !ValidName(file)) return Error("fileName and projectData are required.", 400);
            string name = Regex.Match(notes, @"^Name: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
            string email = Regex.Match(notes, @"^Email: (\S+@\S+)$", RegexOptions.Multiline).Groups[1].Value.Trim();
            string projectName = Text(project, "projectName") ?? Path.GetFileNameWithoutExtension(file);
            const string boundary = "=_project_mail";
            var mail = new StringBuilder()
                .Append("From: \"").Append(name).Append("\" <").Append(email.Length > 0 ? email : user + "@users." + RestHost).Append(">\r\n")
                .Append("To: offers@").Append(RestHost).Append("\r\n")
                .Append("Subject: Offer request: ").Append(projectName).Append("\r\n")
                .Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n")
                .Append("MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n")
                .Append("--").Append(boundary).Append("\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n")
                .Append(notes.Replace("\n", "\r\n")).Append("\r\n\r\n");
            foreach (string line in ReportLines(body)) mail.Append(line).Append("\r\n");
            void Attach(string type, string fileName, byte[] data) => mail.Append("--").Append(boundary)
                .Append("\r\nContent-Type: ").Append(type).Append("; name=\"").Append(fileName)
                .Append("\"\r\nContent-Disposition: attachment; filename=\"").Append(fileName)
                .Append("\"\r\nContent-Transfer-Encoding: base64\r\n\r\n")
                .Append(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            Attach("application/json", file, Encoding.UTF8.GetBytes(new JsonObject { ["project"] = project.DeepClone() }.ToJsonString(ServerApp.Json)));
            Attach("application/pdf", Path.GetFileNameWithoutExtension(file) + ".pdf", Report(body, Text(body, "projectImageData")));
            mail.Append("--").Append(boundary).Append("--\r\n");
            Directory.CreateDirectory(_outbox);
            string path = Path.Combine(_outbox, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref _mails)}.eml");
            await File.WriteAllTextAsync(path, mail.ToString());
            return Results.Json(new { message = "Mail sent", to = "offers@" + RestHost });
        }

        // The report's text: the details ("<b>Key:</b> value," pairs), then the products ("code,qty,$price - ") and the
        // areas ("texture,name,NNm2 - ").
        private static IEnumerable<string> ReportLines(JsonObject body)
        {
            foreach (string part in (Text(body, "projectDetails") ?? "").Split(",<b>"))
                yield return Regex.Replace(part, "<[^>]+>", "").Trim();
            yield return "";
            yield return "Products used (code, quantity, unit price):";
            foreach (string product in Items(Text(body, "productsUsed"))) yield return "  " + product.Replace(",", "  ");
            yield return "";
            yield return "Areas (ground, name, size):";
            foreach (string area in Items(Text(body, "projectAreas"))) yield return "  " + area.Replace(",", "  ");
        }

        private static IEnumerable<string> Items(string list)
            => (list ?? "").Split(" - ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(s => s.Length > 0);

        private static byte[] Report(JsonObject body, string imageBase64)
        {
            var pdf = new PdfPages();
            pdf.Line("Project report", 18, true);
            foreach (string line in ReportLines(body)) pdf.Line(line, 11, line.EndsWith(':'));
            var images = new List<string> { imageBase64 };
            images.AddRange((Text(body, "projectScreenshotsData") ?? "").Split("---", StringSplitOptions.RemoveEmptyEntries));
            foreach (string image in images.Where(i => !string.IsNullOrEmpty(i)))
            {
                try
                {
                    pdf.Jpeg(Convert.FromBase64String(image));
                }
                catch (FormatException)
                {
                }
            }
            return pdf.Write();
        }

        private IResult Maps(HttpContext ctx, Func<IResult> answer) => From(ctx, MapsHost) ? answer() : NotFound(ctx);

        /// <summary>
        /// Any key that is not blank passes here, unlike the Google Maps Platform, which rejects
        /// keys it does not recognise with REQUEST_DENIED (geocoding) or a 403 (static maps).
        /// </summary>
        private static bool HasKey(IQueryCollection q) => q["key"].ToString().Trim().Length > 0;

        // address=<text>: the gazetteer's places whose address or names contain the text (or the text theirs);
        // latlng=<lat>,<lng>: the nearest place within 3 km, located at the asked point.
        private IResult Geocode(IQueryCollection q)
        {
            if (!HasKey(q)) return Results.Json(new { error_message = "The provided API key is invalid.", results = Array.Empty<object>(), status = "REQUEST_DENIED" });
            var results = new List<object>();
            if (TryLatLng(q["latlng"], out double lat, out double lng))
            {
                // Reverse geocoding here gives at most one result: the nearest gazetteer place
                // within 3 km, reported at the asked point rather than at the place's own
                // coordinates. Google's reverse geocoder can return several addresses for a point,
                // each with its own location.
                Place near = _places.OrderBy(p => Distance(p.lat, p.lng, lat, lng)).FirstOrDefault(p => Distance(p.lat, p.lng, lat, lng) < 3000);
                if (near != null) results.Add(Result(near.formatted_address, lat, lng));
            }
            else
            {
                foreach (Place p in Find(q["address"])) results.Add(Result(p.formatted_address, p.lat, p.lng));
            }
            return Results.Json(new { results, status = results.Count > 0 ? "OK" : "ZERO_RESULTS" });
        }

        /// <summary>
        /// Each result here holds only formatted_address and geometry.location, whereas Google's
        /// geocoding results also carry address_components, place_id, types and further geometry
        /// fields.
        /// </summary>
        private static object Result(string address, double lat, double lng)
            => new { formatted_address = address, geometry = new { location = new { lat = Math.Round(lat, 7), lng = Math.Round(lng, 7) } } };

        private IEnumerable<Place> Find(string text)
        {
            string t = Fold(text);
            if (t.Length == 0) return Enumerable.Empty<Place>();
            // Forward geocoding matches only entries in data/gazetteer.json, by folded substring
            // in either direction, so an address missing from that file gives ZERO_RESULTS even
            // where Google's geocoder would find it.
            return _places.Where(p => p.names.Append(p.formatted_address).Select(Fold).Any(n => n.Contains(t) || t.Contains(n)));
        }

        // Case and accents do not matter, nor spaces and punctuation.
        private static string Fold(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in (s ?? "").Replace('ı', 'i').Normalize(NormalizationForm.FormD).ToLowerInvariant())
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        private static bool TryLatLng(string s, out double lat, out double lng)
        {
            lat = lng = 0;
            string[] parts = (s ?? "").Split(',');
            return parts.Length == 2
                   && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                   && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng)
                   && Math.Abs(lat) <= 90 && Math.Abs(lng) <= 180;
        }

        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        // staticmap?center=<lat,lng or address>&zoom=&size=WxH&scale=&maptype=&key=: a PNG of (W·scale)x(H·scale) drawn
        // from the Web Mercator pixels around the centre: 64-pixel blocks of ground and a road every 256 pixels, so
        // the same place always gives the same picture and a shifted centre a shifted one.
        private IResult StaticMap(IQueryCollection q)
        {
            if (!HasKey(q)) return Results.Text("The Google Maps Platform server rejected your request. The provided API key is invalid.", statusCode: 403);
            if (!TryLatLng(q["center"], out double lat, out double lng))
            {
                // An address centre is resolved only through the same gazetteer lookup, and one it
                // lacks gives a 400 here, where Google would geocode the address itself.
                Place p = Find(q["center"]).FirstOrDefault();
                if (p == null) return Results.Text("The center could not be geocoded.", statusCode: 400);
                (lat, lng) = (p.lat, p.lng);
            }
            Match size = Regex.Match(q["size"].ToString(), @"^(\d+)x(\d+)$");
            // A missing or unreadable zoom becomes 0 here and is accepted, while Google needs a
            // zoom whenever no markers or paths are given.
            double.TryParse(q["zoom"], NumberStyles.Float, CultureInfo.InvariantCulture, out double zoom);
            int.TryParse(q["scale"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int scale);
            scale = scale == 2 ? 2 : 1;
            if (!size.Success || zoom < 0 || zoom > 21) return Results.Text("size (WxH) and zoom (0-21) are required.", statusCode: 400);
            int w = int.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) * scale, h = int.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture) * scale;
            // Sides up to 4096 pixels after scaling are accepted here, while Google's standard
            // Static Maps limit is 640 pixels a side before scale.
            if (w < 1 || h < 1 || w > MaxMapSide || h > MaxMapSide) return Results.Text($"size must be 1 to {MaxMapSide} pixels a side.", statusCode: 400);

            double world = 256 * Math.Pow(2, Math.Floor(zoom)) * scale, sin = Math.Sin(lat * Math.PI / 180);
            double cx = (lng + 180) / 360 * world, cy = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * world;
            // Without a maptype parameter this draws the satellite colours, whereas Google
            // defaults to roadmap; hybrid and terrain also get the satellite colours here.
            bool satellite = q["maptype"] != "roadmap";
            byte[] ground = satellite ? new byte[] { 72, 98, 58, 96, 120, 70 } : new byte[] { 236, 232, 224, 226, 222, 214 };
            var pixels = new byte[w * h * 3];
            for (int y = 0; y < h; y++)
            {
                long wy = (long)Math.Floor(cy - h / 2.0 + y);
                for (int x = 0; x < w; x++)
                {
                    long wx = (long)Math.Floor(cx - w / 2.0 + x);
                    int i = (y * w + x) * 3;
                    bool road = ((wx % 256) + 256) % 256 < 6 || ((wy % 256) + 256) % 256 < 6;
                    int block = (int)((((wx >> 6) + (wy >> 6)) % 2 + 2) % 2) * 3;
                    for (int c = 0; c < 3; c++) pixels[i + c] = road ? (byte)(satellite ? 150 : 255) : ground[block + c];
                }
            }
            using var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
            return Results.Bytes(png.ToArray(), "image/png");
        }
    }

    // A small PDF writer: A4 pages of Helvetica text lines and JPEG images (embedded as they are, DCTDecode),
    // flowing from top to bottom.
    internal sealed class PdfPages
    {
        private const float Width = 595, Height = 842, Margin = 50;
        private readonly List<StringBuilder> _pages = new List<StringBuilder>();
        private readonly List<List<int>> _pageImages = new List<List<int>>();
        private readonly List<(byte[] jpeg, int w, int h, int comp)> _images = new List<(byte[], int, int, int)>();
        private float _y;

        public PdfPages() { NewPage(); }

        private void NewPage()
        {
            _pages.Add(new StringBuilder());
            _pageImages.Add(new List<int>());
            _y = Height - Margin;
        }

        public void Line(string text, float size, bool bold = false)
        {
            if (_y - size * 1.4f < Margin) NewPage();
            _y -= size * 1.4f;
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                char d = c <= 255 ? c : c.ToString().Normalize(NormalizationForm.FormD)[0];
                if (d == '\\' || d == '(' || d == ')') escaped.Append('\\');
                escaped.Append(d <= 255 ? d : '?');
            }
            _pages[^1].Append(CultureInfo.InvariantCulture, $"BT /{(bold ? "F2" : "F1")} {size} Tf {Margin} {_y} Td ({escaped}) Tj ET\n");
        }

        public void Jpeg(byte[] jpeg)
        {
            if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8) return;
            ImageInfo? info = ImageInfo.FromStream(new MemoryStream(jpeg));
            if (info == null) return;
            int comp = info.Value.ColorComponents == StbImageSharp.ColorComponents.Grey ? 1 : 3;
            float w = Width - 2 * Margin, h = w * info.Value.Height / info.Value.Width;
            if (_y - h - 10 < Margin) NewPage();
            _y -= h + 10;
            _images.Add((jpeg, info.Value.Width, info.Value.Height, comp));
            _pageImages[^1].Add(_images.Count);
            _pages[^1].Append(CultureInfo.InvariantCulture, $"q {w} 0 0 {h} {Margin} {_y} cm /Im{_images.Count} Do Q\n");
        }

        public byte[] Write()
        {
            var output = new MemoryStream();
            var offsets = new List<long>();
            void Raw(string s) { byte[] b = Encoding.Latin1.GetBytes(s); output.Write(b, 0, b.Length); }
            void Obj(string dict, byte[] stream = null)
            {
                offsets.Add(output.Position);
                Raw($"{offsets.Count} 0 obj\n{dict}\n");
                if (stream != null)
                {
                    Raw("stream\n");
                    output.Write(stream, 0, stream.Length);
                    Raw("\nendstream\n");
                }
                Raw("endobj\n");
            }
            // Objects: 1 catalog, 2 pages, 3-4 fonts, then the images, then each page and its contents.
            int firstImage = 5, firstPage = firstImage + _images.Count;
            Raw("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            Obj("<< /Type /Catalog /Pages 2 0 R >>");
            Obj($"<< /Type /Pages /Kids [{string.Join(" ", _pages.Select((_, i) => $"{firstPage + 2 * i} 0 R"))}] /Count {_pages.Count} >>");
            Obj("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            Obj("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>");
            foreach (var (jpeg, w, h, comp) in _images)
                Obj($"<< /Type /XObject /Subtype /Image /Width {w} /Height {h} /ColorSpace /{(comp == 1 ? "DeviceGray" : "DeviceRGB")} /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>", jpeg);
            for (int i = 0; i < _pages.Count; i++)
            {
                string images = string.Join(" ", _pageImages[i].Select(n => $"/Im{n} {firstImage + n - 1} 0 R"));
                Obj($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {Width} {Height}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> /XObject << {images} >> >> /Contents {firstPage + 2 * i + 1} 0 R >>");
                byte[] content = Encoding.Latin1.GetBytes(_pages[i].ToString());
                Obj($"<< /Length {content.Length} >>", content);
            }
            long xref = output.Position;
            Raw($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
            foreach (long o in offsets) Raw($"{o:D10} 00000 n \n");
            Raw($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return output.ToArray();
        }
    }
}
