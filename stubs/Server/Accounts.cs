// Stand-in for the sign-in portal's accounts: users from data/users.json (salted SHA-256 passwords), bearer tokens in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandInServer
{
    public sealed class User
    {
        public string auth_id;
        public string email;
        public string name_surname;
        public string firm;
        public string phone;
        public bool configurator_access;
        public string password_salt;
        public string password_sha256;

        public object Profile() => new { auth_id, name_surname, firm, phone, email };

        public bool PasswordMatches(string password)
        {
            byte[] salt = Convert.FromHexString(password_salt);
            byte[] hash = SHA256.HashData(salt.Concat(Encoding.UTF8.GetBytes(password)).ToArray());
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromHexString(password_sha256));
        }
    }

    public sealed class Accounts
    {
        private readonly List<User> _users;
        private readonly ConcurrentDictionary<string, User> _tokens = new ConcurrentDictionary<string, User>();

        public Accounts(string path)
        {
            _users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(path), ServerApp.Json);
        }

        public async Task<IResult> Login(HttpContext ctx)
        {
            string email = null, password = null;
            try
            {
                if (ctx.Request.HasFormContentType)
                {
                    var form = await ctx.Request.ReadFormAsync();
                    email = form["email"];
                    password = form["password"];
                }
                else
                {
                    using var doc = await JsonDocument.ParseAsync(ctx.Request.Body);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        email = Str(doc.RootElement, "email");
                        password = Str(doc.RootElement, "password");
                    }
                }
            }
            catch (JsonException)
            {
                return Results.Json(new { message = "The request body is not valid JSON.", status = "error" }, statusCode: 400);
            }

            var errors = new Dictionary<string, string[]>();
            if (string.IsNullOrWhiteSpace(email)) errors["email"] = new[] { "The email field is required." };
            if (string.IsNullOrEmpty(password)) errors["password"] = new[] { "The password field is required." };
            if (errors.Count > 0)
                return Results.Json(new { message = errors.Values.First()[0], status = "error", errors }, statusCode: 422);

            var user = _users.FirstOrDefault(u => string.Equals(u.email, email.Trim(), StringComparison.OrdinalIgnoreCase));
            if (user == null || !user.PasswordMatches(password))
                return Results.Json(new { message = "These credentials do not match our records.", status = "error" }, statusCode: 401);
            if (!user.configurator_access)
                return Results.Json(new { message = "This account has no access to the configurator.", status = "forbidden" }, statusCode: 403);

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            _tokens[token] = user;
            return Results.Json(new { token });
        }

        // The user of "Authorization: Bearer <token>", or null.
        public User Authenticate(HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(header) || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            return _tokens.TryGetValue(header.Substring(7).Trim(), out var user) ? user : null;
        }

        private static string Str(JsonElement obj, string name)
            => obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    }
}
