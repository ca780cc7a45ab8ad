// Stand-in for the services the older scene-based app calls: the old catalogue API at catalog.example (filters,
// all products, filtered products; its model files under /models/), the popular-models list (/api/popular-models)
// and the product service at productservice.example (which products have a safezone, and each safezone's meshes).
// All from data/products.json and the product files, with data/old-catalog.json for what only the old catalogue
// has (brand, certificates, the popular models' prices).
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServer
{
    public sealed class OldCatalogData
    {
        public int brand_id;
        public List<OldCertificate> certificates = new List<OldCertificate>();
        public Dictionary<string, int> prices = new Dictionary<string, int>();
    }

    public sealed class OldCertificate
    {
        public int id;
        public string name;
        public List<string> products = new List<string>();
    }

    public sealed class OldServices
    {
        private const string CatalogHost = "catalog.example", ProductHost = "productservice.example";
        private readonly CatalogData _data;
        private readonly OldCatalogData _old;
        private readonly string _files;

        private OldServices(string dataDir)
        {
            _data = JsonSerializer.Deserialize<CatalogData>(File.ReadAllText(Path.Combine(dataDir, "products.json")), ServerApp.Json);
            _old = JsonSerializer.Deserialize<OldCatalogData>(File.ReadAllText(Path.Combine(dataDir, "old-catalog.json")), ServerApp.Json);
            _files = Path.Combine(dataDir, "files");
        }

        public static void Map(WebApplication app, string dataDir)
        {
            var s = new OldServices(dataDir);
            app.MapGet("/api/getfilter", (HttpContext ctx) => s.Catalog(ctx, () => s.Filters()));
            app.MapGet("/api/main", (HttpContext ctx) => s.Catalog(ctx, () => Envelope(s._data.products.Select(s.OldProduct))));
            app.MapGet("/api/filtered-product", (HttpContext ctx) => s.Catalog(ctx, () => Envelope(s.Filtered(ctx.Request.Query).Select(s.OldProduct))));
            app.MapGet("/api/popular-models", (HttpContext ctx) => s.Catalog(ctx, () => Envelope(s.Popular())));
            app.MapGet("/models/{file}", (HttpContext ctx, string file) => s.Model(ctx, file));
            app.MapGet("/blobs/safezones/list", (HttpContext ctx) => s.SafezoneList(ctx));
            app.MapGet("/safezones/download/{file}", (HttpContext ctx, string file) => s.Safezone(ctx, file));
        }

        private static bool From(HttpContext ctx, string host)
        {
            string named = ctx.Request.Headers["X-Original-Host"];
            return string.IsNullOrEmpty(named) || string.Equals(named, host, StringComparison.OrdinalIgnoreCase);
        }

        private static IResult NotFound(HttpContext ctx) => Results.Json(
            new { message = $"Not found: {ctx.Request.Method} {ServerApp.OriginalHost(ctx)}{ctx.Request.Path}" }, statusCode: 404);

        private static object Envelope(IEnumerable<object> data) => new { status = true, message = "OK", code = "200", data = data.ToList() };

        // The catalogue API answers only requests that carry an X-Auth-Key.
        private IResult Catalog(HttpContext ctx, Func<object> answer)
        {
            if (!From(ctx, CatalogHost)) return NotFound(ctx);
            if (string.IsNullOrEmpty(ctx.Request.Headers["X-Auth-Key"]))
                return Results.Json(new { status = false, message = "Missing X-Auth-Key.", code = "401", data = (object)null }, statusCode: 401);
            return Results.Json(answer(), ServerApp.Json);
        }

        // Model types (categories and their sub-categories, upper_id naming the parent), ages, activities (the API's
        // key is spelled "activites") and certificates.
        private object Filters()
        {
            var types = new List<object>();
            foreach (var c in _data.categories)
            {
                types.Add(new { c.id, _old.brand_id, meta = new { c.name, upper_id = (string)null } });
                foreach (var sub in c.sub ?? new List<Named>())
                    types.Add(new { sub.id, _old.brand_id, meta = new { sub.name, upper_id = c.id.ToString(CultureInfo.InvariantCulture) } });
            }
            return new
            {
                status = true, message = "OK", code = "200",
                data = new
                {
                    filters = types,
                    ages = _data.ages.Select(a => new { a.id, meta = new { a.name, upper_id = (string)null } }),
                    activites = _data.activities.Select(a => new { a.id, image = a.image ?? "", meta = new { a.name, upper_id = a.group_id.ToString(CultureInfo.InvariantCulture) } }),
                    certificates = _old.certificates.Select(c => new { c.id, c.name }),
                },
            };
        }

        // filtered-product?code=&filter=&age=&certificate=&activities= (empty: any); code matches part of the product code.
        private IEnumerable<Product> Filtered(IQueryCollection q)
        {
            string code = q["code"].ToString().Trim();
            int? type = Id(q, "filter"), age = Id(q, "age"), cert = Id(q, "certificate"), act = Id(q, "activities");
            var types = new HashSet<int>();
            if (type != null)
            {
                types.Add(type.Value);
                foreach (var sub in _data.categories.Where(c => c.id == type).SelectMany(c => c.sub ?? new List<Named>())) types.Add(sub.id);
            }
            var certified = cert == null ? null : new HashSet<string>(_old.certificates.Where(c => c.id == cert).SelectMany(c => c.products));
            return _data.products.Where(p =>
                (code.Length == 0 || p.code.Contains(code, StringComparison.OrdinalIgnoreCase))
                && (type == null || p.categories.Any(types.Contains))
                && (age == null || p.age == age.Value.ToString(CultureInfo.InvariantCulture))
                && (certified == null || certified.Contains(p.code))
                && (act == null || p.activities.Contains(act.Value)));
        }

        private static int? Id(IQueryCollection q, string key)
            => int.TryParse(q[key].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : null;

        // The old API's product: the image path without its leading slash (the app puts its host before it), the
        // model file under /models/ when the product has one.
        private object OldProduct(Product p) => new
        {
            p.id, p.code,
            featured_image = (p.featured_image ?? "").TrimStart('/'),
            p.drop_height, p.security_area,
            age = Age(p),
            files = HasModel(p) ? new[] { new { file = "models/" + p.code.ToLowerInvariant() + ".fbx", upper_id = "0" } } : Array.Empty<object>(),
        };

        private object Age(Product p)
        {
            var a = _data.ages.FirstOrDefault(x => x.id.ToString(CultureInfo.InvariantCulture) == p.age);
            return new { id = a?.id ?? 0, name = a?.name ?? "" };
        }

        // Popular models, most popular first, as the popular-models endpoint gives them (image path with its slash).
        private IEnumerable<object> Popular() => _data.products.Where(p => p.popular).OrderByDescending(p => p.popularity).Select(p => (object)new
        {
            p.id, p.code, p.featured_image, p.drop_height, p.security_area,
            age = Age(p),
            files = HasModel(p) ? new[] { new { file = "models/" + p.code.ToLowerInvariant() + ".fbx", upper_id = "0" } } : Array.Empty<object>(),
            price = _old.prices.TryGetValue(p.code, out int price) ? price : 0,
        });

        private bool HasModel(Product p) => !string.IsNullOrEmpty(p.fbx_file);

        private byte[] ModelBytes(Product p)
        {
            if (!HasModel(p)) return null;
            // The product's model file in storage (a full address names the same storage path).
            string rel = Uri.TryCreate(p.fbx_file, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : p.fbx_file;
            string path = Path.GetFullPath(Path.Combine(_files, rel.TrimStart('/')));
            return path.StartsWith(_files, StringComparison.Ordinal) && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        private Product ByFile(string file, string extension)
            => file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
                ? _data.products.FirstOrDefault(p => string.Equals(p.code + extension, file, StringComparison.OrdinalIgnoreCase))
                : null;

        // GET /models/<code>.fbx: the product's model as the old app's models are built: its root nodes "Layer:0" (the
        // safezone, a mesh) and "Layer:1" (the equipment). The product files keep the safezone mesh on a child of
        // Layer:0, which this moves onto Layer:0 itself. GLB, under the .fbx name the app asks for.
        private IResult Model(HttpContext ctx, string file)
        {
            var p = ByFile(file, ".fbx");
            byte[] bytes = p == null || !From(ctx, CatalogHost) ? null : ModelBytes(p);
            if (bytes == null) return NotFound(ctx);
            var glb = Glb.Read(bytes);
            if (glb == null) return Results.File(bytes, "application/octet-stream");
            var nodes = glb.Json["nodes"].AsArray();
            foreach (var node in nodes)
            {
                if ((string)node["name"] != "Layer:0" || node["children"] is not JsonArray children) continue;
                var safezone = children.Select(c => nodes[(int)c]).FirstOrDefault(c => (string)c["name"] == "Safezone" && c["mesh"] != null);
                if (safezone == null) continue;
                foreach (string key in new[] { "mesh", "translation", "rotation", "scale" })
                    if (safezone[key] != null) node[key] = safezone[key].DeepClone();
                node.AsObject().Remove("children");
            }
            return Results.File(glb.Write(), "application/octet-stream");
        }

        // Products whose model holds a safezone mesh.
        private IEnumerable<(Product Product, object Mesh)> Safezones()
        {
            foreach (var p in _data.products)
            {
                var mesh = SafezoneMesh(p);
                if (mesh != null) yield return (p, mesh);
            }
        }

        // The safezone mesh of a product in the space of the model's Layer:0 node: the vertices and triangles of the
        // mesh the model shows as its safezone, in Unity's left-handed axes (X mirrored, winding flipped).
        private object SafezoneMesh(Product p)
        {
            var glb = ModelBytes(p) is byte[] bytes ? Glb.Read(bytes) : null;
            var node = glb?.Json["nodes"]?.AsArray().FirstOrDefault(n => (string)n["name"] == "Safezone" && n["mesh"] != null);
            if (node == null) return null;
            var primitive = glb.Json["meshes"][(int)node["mesh"]]["primitives"][0];
            float[] positions = glb.Floats((int)primitive["attributes"]["POSITION"]);
            int[] triangles = primitive["indices"] != null ? glb.Ints((int)primitive["indices"]) : Enumerable.Range(0, positions.Length / 3).ToArray();
            for (int i = 0; i + 2 < triangles.Length; i += 3) (triangles[i + 1], triangles[i + 2]) = (triangles[i + 2], triangles[i + 1]);
            var vertices = Enumerable.Range(0, positions.Length / 3).Select(i => new { x = -positions[3 * i], y = positions[3 * i + 1], z = positions[3 * i + 2] });
            return new { vertices, triangles };
        }

        // GET /blobs/safezones/list (header user_id): {"files":["<code>.json", ...]}.
        private IResult SafezoneList(HttpContext ctx)
        {
            if (!From(ctx, ProductHost)) return NotFound(ctx);
            if (string.IsNullOrEmpty(ctx.Request.Headers["user_id"]))
                return Results.Json(new { message = "Missing user_id." }, statusCode: 401);
            return Results.Json(new { files = Safezones().Select(s => s.Product.code + ".json").ToList() });
        }

        // GET /safezones/download/<code>.json: {"name":"<code>","meshes":[{"vertices":[{"x","y","z"}...],"triangles":[...]}]}.
        private IResult Safezone(HttpContext ctx, string file)
        {
            var p = ByFile(file, ".json");
            var mesh = p == null || !From(ctx, ProductHost) ? null : SafezoneMesh(p);
            if (string.IsNullOrEmpty(ctx.Request.Headers["user_id"]))
                return Results.Json(new { message = "Missing user_id." }, statusCode: 401);
            return mesh == null ? NotFound(ctx) : Results.Json(new { name = p.code, meshes = new[] { mesh } }, ServerApp.Json);
        }

        // A glTF binary: its JSON chunk to read and change, its binary chunk to read accessors from.
        private sealed class Glb
        {
            public JsonNode Json;
            public byte[] Bin;

            public static Glb Read(byte[] b)
            {
                if (b.Length < 20 || BitConverter.ToUInt32(b, 0) != 0x46546C67) return null;
                int jsonLength = BitConverter.ToInt32(b, 12);
                var glb = new Glb { Json = JsonNode.Parse(Encoding.UTF8.GetString(b, 20, jsonLength)) };
                int bin = 20 + jsonLength;
                glb.Bin = bin + 8 <= b.Length ? b.AsSpan(bin + 8, BitConverter.ToInt32(b, bin)).ToArray() : Array.Empty<byte>();
                return glb;
            }

            public byte[] Write()
            {
                byte[] json = Encoding.UTF8.GetBytes(Json.ToJsonString());
                int jsonPadded = (json.Length + 3) & ~3, binPadded = (Bin.Length + 3) & ~3;
                using var ms = new MemoryStream();
                using var w = new BinaryWriter(ms);
                w.Write(0x46546C67u); w.Write(2u); w.Write(12 + 8 + jsonPadded + (Bin.Length > 0 ? 8 + binPadded : 0));
                w.Write(jsonPadded); w.Write(0x4E4F534Au); w.Write(json); for (int i = json.Length; i < jsonPadded; i++) w.Write((byte)' ');
                if (Bin.Length > 0)
                {
                    w.Write(binPadded); w.Write(0x004E4942u); w.Write(Bin); for (int i = Bin.Length; i < binPadded; i++) w.Write((byte)0);
                }
                return ms.ToArray();
            }

            private (int Offset, int Count, int Stride, int Type) Accessor(int index, int components)
            {
                var a = Json["accessors"][index];
                var view = Json["bufferViews"][(int)a["bufferView"]];
                int offset = (int?)view["byteOffset"] ?? 0;
                offset += (int?)a["byteOffset"] ?? 0;
                int type = (int)a["componentType"];
                int size = type == 5126 || type == 5125 ? 4 : type == 5123 || type == 5122 ? 2 : 1;
                return (offset, (int)a["count"] * components, (int?)view["byteStride"] ?? size * components, type);
            }

            public float[] Floats(int accessor)
            {
                var (offset, count, stride, _) = Accessor(accessor, 3);
                var values = new float[count];
                for (int i = 0; i < count; i++) values[i] = BitConverter.ToSingle(Bin, offset + i / 3 * stride + i % 3 * 4);
                return values;
            }

            public int[] Ints(int accessor)
            {
                var (offset, count, _, type) = Accessor(accessor, 1);
                var values = new int[count];
                for (int i = 0; i < count; i++)
                    values[i] = type == 5125 ? (int)BitConverter.ToUInt32(Bin, offset + 4 * i)
                        : type == 5123 ? BitConverter.ToUInt16(Bin, offset + 2 * i) : Bin[offset + i];
                return values;
            }
        }
    }
}
