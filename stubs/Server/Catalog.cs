// Stand-in for the catalogue API: products and filters from data/products.json, searched, filtered, sorted and paged.
using System.Globalization;
using System.Text.Json;

namespace StandInServer
{
    public sealed class Product
    {
        // Sent as they are (the program's Product DTO).
        public int id;
        public string code;
        public string name;
        public string list_name;
        public string slug;
        public string featured_image;
        public string age;
        public string security_area;
        public string capacity;
        public string drop_height;
        public string lenght;
        public string width;
        public string height;
        public bool popular;
        public string fbx_file;
        public string dwg_file;
        // Kept for filtering and sorting.
        public int[] categories = Array.Empty<int>();
        public int[] collections = Array.Empty<int>();
        public int[] activities = Array.Empty<int>();
        public int popularity;
        public DateTime created_at;

        public object Wire() => new
        {
            id, code, name, list_name, slug, featured_image, age, security_area, capacity, drop_height,
            lenght, width, height, popular, fbx_file, dwg_file,
        };
    }

    public sealed class Named
    {
        public int id;
        public string name;
        public string slug;
        public string image;
        public int group_id;
        public List<Named> sub;
    }

    public sealed class CatalogData
    {
        public List<Named> categories;
        public List<Named> ages;
        public List<Named> collections;
        public List<Named> activities;
        public List<Named> groups;
        public List<Product> products;
    }

    public sealed class Catalog
    {
        private const int DefaultPerPage = 20, MaxPerPage = 100;
        private readonly CatalogData _data;

        public Catalog(string path)
        {
            _data = JsonSerializer.Deserialize<CatalogData>(File.ReadAllText(path), ServerApp.Json);
        }

        public IReadOnlyList<Product> All => _data.products;

        // GET /api/v2/products: lang, per_page, page, s, cat[], e[], a[], g[], c[], min_/max_ c, s_a, d_h, sort.
        public IResult Products(HttpContext ctx)
        {
            var q = ctx.Request.Query;
            var errors = new Dictionary<string, string[]>();

            int perPage = Int(q, "per_page", DefaultPerPage, errors);
            int page = Int(q, "page", 1, errors);
            var cats = Ids(q, "cat", errors);
            var ages = Ids(q, "e", errors);
            var acts = Ids(q, "a", errors);
            var groupSubs = Ids(q, "g", errors);
            var cols = Ids(q, "c", errors);
            var ranges = new List<(Func<Product, string> Field, double? Min, double? Max)>
            {
                (p => p.capacity, Num(q, "min_c", errors), Num(q, "max_c", errors)),
                (p => p.security_area, Num(q, "min_s_a", errors), Num(q, "max_s_a", errors)),
                (p => p.drop_height, Num(q, "min_d_h", errors), Num(q, "max_d_h", errors)),
            };
            string sort = q["sort"].ToString();
            if (sort.Length > 0 && !new[] { "new", "pop", "c_d", "c_a", "a_d", "a_a" }.Contains(sort))
                errors["sort"] = new[] { "The selected sort is invalid." };
            if (errors.Count > 0)
                return Results.Json(new { message = errors.Values.First()[0], errors }, statusCode: 422);

            perPage = Math.Clamp(perPage, 1, MaxPerPage);
            page = Math.Max(1, page);

            // A top-level category id stands for all its sub-categories.
            var catSet = new HashSet<int>(cats);
            foreach (var c in _data.categories.Where(c => cats.Contains(c.id)))
                foreach (var s in c.sub ?? new List<Named>()) catSet.Add(s.id);
            var terms = q["s"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            IEnumerable<Product> found = _data.products.Where(p =>
                terms.All(t => Contains(p.code, t) || Contains(p.name, t) || Contains(p.list_name, t) || Contains(p.slug, t))
                && (catSet.Count == 0 || p.categories.Any(catSet.Contains))
                && (ages.Count == 0 || int.TryParse(p.age, out int age) && ages.Contains(age))
                && (acts.Count == 0 || p.activities.Any(acts.Contains))
                && (groupSubs.Count == 0 || p.activities.Any(groupSubs.Contains))
                && (cols.Count == 0 || p.collections.Any(cols.Contains))
                && ranges.All(r => InRange(Value(r.Field(p)), r.Min, r.Max)));

            IOrderedEnumerable<Product> ordered = sort switch
            {
                "pop" => found.OrderByDescending(p => p.popularity),
                "c_d" => found.OrderByDescending(p => Value(p.capacity) ?? double.MinValue),
                "c_a" => found.OrderBy(p => Value(p.capacity) ?? double.MaxValue),
                "a_d" => found.OrderByDescending(p => Value(p.security_area) ?? double.MinValue),
                "a_a" => found.OrderBy(p => Value(p.security_area) ?? double.MaxValue),
                _ => found.OrderByDescending(p => p.created_at),
            };
            var list = ordered.ThenBy(p => p.code, StringComparer.Ordinal).ToList();

            int total = list.Count;
            int lastPage = Math.Max(1, (total + perPage - 1) / perPage);
            var pageItems = list.Skip((page - 1) * perPage).Take(perPage).ToList();
            int from = pageItems.Count > 0 ? (page - 1) * perPage + 1 : 0;
            return Results.Json(new
            {
                data = pageItems.Select(p => p.Wire()),
                pagination = new
                {
                    current_page = page,
                    last_page = lastPage,
                    per_page = perPage,
                    total,
                    from,
                    to = pageItems.Count > 0 ? from + pageItems.Count - 1 : 0,
                    has_more = page < lastPage,
                    next_page_url = page < lastPage ? PageUrl(ctx, page + 1) : null,
                    prev_page_url = page > 1 ? PageUrl(ctx, Math.Min(page - 1, lastPage)) : null,
                },
            });
        }

        // GET /api/v2/filters: what the products use, and their value ranges rounded outwards to whole units.
        public object Filters()
        {
            var ps = _data.products;
            var usedSubs = new HashSet<int>(ps.SelectMany(p => p.categories));
            var usedAges = new HashSet<string>(ps.Select(p => p.age));
            var usedActs = new HashSet<int>(ps.SelectMany(p => p.activities));
            var usedCols = new HashSet<int>(ps.SelectMany(p => p.collections));
            return new
            {
                categories = _data.categories
                    .Select(c => new { c.id, c.name, sub = (c.sub ?? new List<Named>()).Where(s => usedSubs.Contains(s.id)).Select(s => new { s.id, s.name }).ToList() })
                    .Where(c => c.sub.Count > 0),
                collections = _data.collections.Where(c => usedCols.Contains(c.id)).Select(c => new { c.id, c.name, c.slug }),
                ages = _data.ages.Where(a => usedAges.Contains(a.id.ToString(CultureInfo.InvariantCulture))).Select(a => new { a.id, a.name }),
                activities = _data.activities.Where(a => usedActs.Contains(a.id)).Select(a => new { a.id, a.name, image = a.image ?? "", a.group_id }),
                groups = _data.groups.Select(g => new
                {
                    g.id,
                    g.name,
                    subitems = _data.activities.Where(a => a.group_id == g.id && usedActs.Contains(a.id)).Select(a => new { a.id, a.name }).ToList(),
                }).Where(g => g.subitems.Count > 0),
                ranges = new
                {
                    capacity = Range(ps.Select(p => Value(p.capacity))),
                    security_area = Range(ps.Select(p => Value(p.security_area))),
                    drop_height = Range(ps.Select(p => Value(p.drop_height))),
                },
            };
        }

        private static object Range(IEnumerable<double?> values)
        {
            var v = values.Where(x => x.HasValue).Select(x => x.Value).ToList();
            return v.Count == 0 ? new { min = 0.0, max = 0.0 } : new { min = Math.Floor(v.Min()), max = Math.Ceiling(v.Max()) };
        }

        private static bool Contains(string field, string term)
            => field != null && field.Contains(term, StringComparison.OrdinalIgnoreCase);

        private static bool InRange(double? value, double? min, double? max)
        {
            if (min == null && max == null) return true;
            if (value == null) return false;
            return (min == null || value >= min - 1e-9) && (max == null || value <= max + 1e-9);
        }

        private static double? Value(string raw)
            => double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : null;

        private static int Int(IQueryCollection q, string key, int fallback, Dictionary<string, string[]> errors)
        {
            string raw = q[key].ToString();
            if (raw.Length == 0) return fallback;
            if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) return v;
            errors[key] = new[] { $"The {key} must be an integer." };
            return fallback;
        }

        private static double? Num(IQueryCollection q, string key, Dictionary<string, string[]> errors)
        {
            string raw = q[key].ToString();
            if (raw.Length == 0) return null;
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) return v;
            errors[key] = new[] { $"The {key} must be a number." };
            return null;
        }

        // "key[]=1&key[]=2" (also "key=1,2").
        private static HashSet<int> Ids(IQueryCollection q, string key, Dictionary<string, string[]> errors)
        {
            var set = new HashSet<int>();
            foreach (string raw in q[key + "[]"].Concat(q[key]))
                foreach (string part in (raw ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    if (int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)) set.Add(id);
                    else errors[key] = new[] { $"The {key} values must be integers." };
                }
            return set;
        }

        private static string PageUrl(HttpContext ctx, int page)
        {
            var parts = ctx.Request.Query
                .Where(kv => kv.Key != "page")
                .SelectMany(kv => kv.Value.Select(v => kv.Key.Replace("[]", "%5B%5D") + "=" + Uri.EscapeDataString(v ?? "")))
                .Append("page=" + page);
            string scheme = string.IsNullOrEmpty(ctx.Request.Headers["X-Original-Host"]) ? ctx.Request.Scheme : "https";
            return $"{scheme}://{ServerApp.OriginalHost(ctx)}{ctx.Request.Path}?{string.Join("&", parts)}";
        }
    }
}
