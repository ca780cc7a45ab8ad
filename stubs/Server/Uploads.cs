// Stand-in for the feedback and AI render services: validates the multipart uploads, keeps them in the state folder,
// and answers a render made from the scene image it was sent (background keyed in, a colour grade per concept; no AI).
using System.Globalization;
using System.Text.Json;
using StbImageSharp;
using StbImageWriteSharp;

namespace StandInServer
{
    public sealed class Uploads
    {
        private const int MaxSuggestions = 500, MaxSide = 4096;
        private static readonly string[] Concepts =
            { "Photorealistic", "Sunny Day", "Autumn", "Winter", "Evening Lights", "Architectural Sketch" };

        private readonly string _state;
        private int _count;

        public Uploads(string stateDir) { _state = stateDir; }

        // POST /api/v2/feedback: rating 1..5, suggestions (<= 500), different_product (bool), render_image (PNG).
        public async Task<IResult> Feedback(HttpContext ctx, User user)
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            var errors = new Dictionary<string, string[]>();

            string ratingRaw = form?["rating"].ToString() ?? "";
            int rating = 0;
            if (ratingRaw.Length == 0) errors["rating"] = new[] { "The rating field is required." };
            else if (!int.TryParse(ratingRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out rating))
                errors["rating"] = new[] { "The rating must be an integer." };
            else if (rating < 1 || rating > 5) errors["rating"] = new[] { "The rating must be between 1 and 5." };

            string suggestions = form?["suggestions"].ToString() ?? "";
            if (suggestions.Length > MaxSuggestions)
                errors["suggestions"] = new[] { $"The suggestions may not be greater than {MaxSuggestions} characters." };

            string different = form?["different_product"].ToString() ?? "";
            bool? differentProduct = different.ToLowerInvariant() switch
            {
                "" or "0" or "false" => false,
                "1" or "true" or "on" => true,
                _ => null,
            };
            if (differentProduct == null) errors["different_product"] = new[] { "The different product field must be true or false." };

            var image = form?.Files.GetFile("render_image");
            byte[] png = image != null ? await Read(image) : null;
            if (png != null && !IsPng(png)) errors["render_image"] = new[] { "The render image must be a PNG image." };

            if (errors.Count > 0)
                return Results.Json(new { message = "The given data was invalid.", error = errors }, statusCode: 422);

            int id = Interlocked.Increment(ref _count);
            string dir = Folder("feedback", id);
            if (png != null) await File.WriteAllBytesAsync(Path.Combine(dir, "render.png"), png);
            await File.WriteAllTextAsync(Path.Combine(dir, "feedback.json"), JsonSerializer.Serialize(new
            {
                id, user = user.auth_id, email = user.email, rating, suggestions, different_product = differentProduct.Value,
                render_image = png != null ? "render.png" : null, received_at = DateTime.UtcNow,
            }, ServerApp.Json));
            return Results.Json(new { message = "Thank you for your feedback.", id }, statusCode: 201);
        }

        // POST /api/v2/ai-render: image (PNG of the scene), concept (index), concept_name, prompt, background (optional image).
        public async Task<IResult> AiRender(HttpContext ctx, User user)
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            var file = form?.Files.GetFile("image");
            if (file == null || file.Length == 0)
                return Results.Json(new { message = "No image was sent." }, statusCode: 400);

            var scene = Decode(await Read(file));
            if (scene == null)
                return Results.Json(new { message = "The image could not be read." }, statusCode: 422);

            int concept = 0;
            string conceptRaw = form["concept"].ToString(), conceptName = form["concept_name"].ToString();
            if (conceptRaw.Length > 0)
            {
                if (!int.TryParse(conceptRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out concept) || concept < 0 || concept >= Concepts.Length)
                    return Results.Json(new { message = "Unknown render concept." }, statusCode: 422);
            }
            else if (conceptName.Length > 0)
            {
                concept = Array.FindIndex(Concepts, c => string.Equals(c, conceptName, StringComparison.OrdinalIgnoreCase));
                if (concept < 0) return Results.Json(new { message = "Unknown render concept." }, statusCode: 422);
            }

            ImageResult background = null;
            var bgFile = form.Files.GetFile("background");
            if (bgFile != null && bgFile.Length > 0)
            {
                background = Decode(await Read(bgFile));
                if (background == null)
                    return Results.Json(new { message = "The background image could not be read." }, statusCode: 422);
            }

            byte[] rgb = Render(scene, background, concept);
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(rgb, scene.Width, scene.Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
            byte[] output = ms.ToArray();

            int id = Interlocked.Increment(ref _count);
            string dir = Folder("ai-render", id);
            await File.WriteAllBytesAsync(Path.Combine(dir, "render.png"), output);
            await File.WriteAllTextAsync(Path.Combine(dir, "request.json"), JsonSerializer.Serialize(new
            {
                id, user = user.auth_id, concept, concept_name = Concepts[concept], prompt = form["prompt"].ToString(),
                width = scene.Width, height = scene.Height, background = background != null, received_at = DateTime.UtcNow,
            }, ServerApp.Json));
            return Results.Bytes(output, "image/png");
        }

        // ------------------------------------------------------------------ image work

        // The scene's backdrop (the colour of its top-left pixel) is replaced by the background image, scaled to cover;
        // then the concept's grade is applied. Returns RGB bytes.
        private static byte[] Render(ImageResult scene, ImageResult bg, int concept)
        {
            int w = scene.Width, h = scene.Height;
            byte[] src = scene.Data;
            var px = new float[w * h * 3];
            byte kr = src[0], kg = src[1], kb = src[2];
            float scale = bg == null ? 0 : Math.Max((float)bg.Width / w, (float)bg.Height / h);
            float offX = bg == null ? 0 : (bg.Width - w * scale) / 2, offY = bg == null ? 0 : (bg.Height - h * scale) / 2;
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int i = y * w + x, s = i * 4;
                byte r = src[s], g = src[s + 1], b = src[s + 2];
                if (bg != null && Math.Abs(r - kr) + Math.Abs(g - kg) + Math.Abs(b - kb) <= 24)
                {
                    int bx = Math.Clamp((int)(offX + x * scale), 0, bg.Width - 1), by = Math.Clamp((int)(offY + y * scale), 0, bg.Height - 1);
                    int t = (by * bg.Width + bx) * 4;
                    r = bg.Data[t]; g = bg.Data[t + 1]; b = bg.Data[t + 2];
                }
                px[i * 3] = r / 255f; px[i * 3 + 1] = g / 255f; px[i * 3 + 2] = b / 255f;
            }

            if (concept == 5) return Sketch(px, w, h);

            var outBytes = new byte[w * h * 3];
            float cx = (w - 1) / 2f, cy = (h - 1) / 2f, maxD = cx * cx + cy * cy;
            for (int i = 0; i < w * h; i++)
            {
                float r = px[i * 3], g = px[i * 3 + 1], b = px[i * 3 + 2];
                switch (concept)
                {
                    case 0: // Photorealistic: a little more contrast and colour
                        (r, g, b) = Saturate(Contrast(r, 1.12f), Contrast(g, 1.12f), Contrast(b, 1.12f), 1.15f);
                        break;
                    case 1: // Sunny Day: brighter and warmer
                        (r, g, b) = Saturate(r * 1.08f + 0.06f, g * 1.03f + 0.05f, b * 0.92f + 0.02f, 1.2f);
                        break;
                    case 2: // Autumn: towards orange, greens muted
                        (r, g, b) = (Mix(r * 1.12f, 0.80f, 0.15f), Mix(g * 0.95f, 0.45f, 0.15f), Mix(b * 0.75f, 0.15f, 0.15f));
                        break;
                    case 3: // Winter: pale, cold
                        (r, g, b) = Saturate(r, g, b, 0.5f);
                        (r, g, b) = (Mix(r + 0.05f, 1f, 0.12f), Mix(g + 0.07f, 1f, 0.12f), Mix(b * 1.1f + 0.1f, 1f, 0.12f));
                        break;
                    case 4: // Evening Lights: darker, blue dusk, warm highlights, vignette
                    {
                        int x = i % w, y = i / w;
                        float v = 1f - 0.55f * ((x - cx) * (x - cx) + (y - cy) * (y - cy)) / maxD;
                        float lum = Luma(r, g, b), glow = Math.Max(0, lum - 0.7f) * 1.5f;
                        (r, g, b) = ((r * 0.55f + glow * 0.9f) * v, (g * 0.5f + glow * 0.6f) * v, (b * 0.7f + 0.05f + glow * 0.2f) * v);
                        break;
                    }
                }
                outBytes[i * 3] = Byte(r); outBytes[i * 3 + 1] = Byte(g); outBytes[i * 3 + 2] = Byte(b);
            }
            return outBytes;
        }

        // Architectural Sketch: dark Sobel edges of the luminance on warm paper.
        private static byte[] Sketch(float[] px, int w, int h)
        {
            var lum = new float[w * h];
            for (int i = 0; i < w * h; i++) lum[i] = Luma(px[i * 3], px[i * 3 + 1], px[i * 3 + 2]);
            var o = new byte[w * h * 3];
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                float L(int dx, int dy) => lum[Math.Clamp(y + dy, 0, h - 1) * w + Math.Clamp(x + dx, 0, w - 1)];
                float gx = L(1, -1) + 2 * L(1, 0) + L(1, 1) - L(-1, -1) - 2 * L(-1, 0) - L(-1, 1);
                float gy = L(-1, 1) + 2 * L(0, 1) + L(1, 1) - L(-1, -1) - 2 * L(0, -1) - L(1, -1);
                float ink = Math.Clamp(MathF.Sqrt(gx * gx + gy * gy) * 2.5f, 0, 1);
                float shade = 0.85f + 0.15f * lum[y * w + x];
                int i = (y * w + x) * 3;
                o[i] = Byte(0.98f * shade * (1 - ink)); o[i + 1] = Byte(0.96f * shade * (1 - ink)); o[i + 2] = Byte(0.92f * shade * (1 - ink));
            }
            return o;
        }

        private static float Luma(float r, float g, float b) => 0.299f * r + 0.587f * g + 0.114f * b;
        private static float Contrast(float v, float k) => (v - 0.5f) * k + 0.5f;
        private static float Mix(float a, float b, float t) => a + (b - a) * t;
        private static byte Byte(float v) => (byte)Math.Clamp((int)MathF.Round(v * 255f), 0, 255);

        private static (float, float, float) Saturate(float r, float g, float b, float k)
        {
            float l = Luma(r, g, b);
            return (l + (r - l) * k, l + (g - l) * k, l + (b - l) * k);
        }

        private static ImageResult Decode(byte[] bytes)
        {
            try
            {
                var info = ImageInfo.FromStream(new MemoryStream(bytes));
                if (info == null || info.Value.Width <= 0 || info.Value.Height <= 0 || info.Value.Width > MaxSide || info.Value.Height > MaxSide)
                    return null;
                return ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsPng(byte[] b)
            => b.Length > 8 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G';

        private static async Task<byte[]> Read(IFormFile file)
        {
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            return ms.ToArray();
        }

        private string Folder(string kind, int id)
        {
            string dir = Path.Combine(_state, kind, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{id}");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
