// Stand-in for the PlayFab SDK (PlayFab, PlayFab.ClientModels): a sign-in service held by the stand-in itself.
// Accounts (e-mail, user name, display name, salted PBKDF2 password hash, user data) live in
// Application.persistentDataPath/playfab-standin.json. Registering checks the fields and duplicates and answers
// PlayFab's error codes; registering or logging in makes that account the session's player; callbacks run on the
// main thread at the start of the next frame, never synchronously.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.StandIn;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Success = 0,
        Unknown = 1,
        ConnectionError = 2,
        JsonParseError = 3,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        AccountBanned = 1002,
        InvalidUsernameOrPassword = 1003,
        InvalidTitleId = 1004,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        InvalidUsername = 1007,
        InvalidPassword = 1008,
        UsernameNotAvailable = 1009,
        NameNotAvailable = 1058,
        NotAuthenticated = 1074,
        InvalidEmailOrPassword = 1142
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        public override string ToString() => GenerateErrorReport();

        public string GenerateErrorReport()
        {
            var report = new StringBuilder();
            if (!string.IsNullOrEmpty(ApiEndpoint))
            {
                report.Append(ApiEndpoint).Append(": ");
            }
            report.Append(ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (var pair in ErrorDetails)
                {
                    foreach (var message in pair.Value)
                    {
                        report.Append('\n').Append(pair.Key).Append(": ").Append(message);
                    }
                }
            }
            return report.ToString();
        }
    }

    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn() => PlayFabStandInService.Current != null;

        public static void ForgetAllCredentials() => PlayFabStandInService.Current = null;

        /// <summary>
        /// The real SDK sends extraHeaders with its HTTP request; here they are ignored by this and
        /// every other call, and no request's TitleId is read.
        /// </summary>
        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabStandInService.Call("/Client/RegisterPlayFabUser", customData, resultCallback, errorCallback,
                () => PlayFabStandInService.Register(request));
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabStandInService.Call("/Client/LoginWithEmailAddress", customData, resultCallback, errorCallback,
                () => PlayFabStandInService.Login(request));
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabStandInService.Call("/Client/SendAccountRecoveryEmail", customData, resultCallback, errorCallback,
                () => PlayFabStandInService.Recover(request));
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabStandInService.Call("/Client/UpdateUserData", customData, resultCallback, errorCallback,
                () => PlayFabStandInService.UpdateData(request));
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabStandInService.Call("/Client/GetUserData", customData, resultCallback, errorCallback,
                () => PlayFabStandInService.GetData(request));
        }
    }

    internal sealed class PlayFabServiceException : Exception
    {
        public readonly PlayFabErrorCode Code;
        public readonly Dictionary<string, List<string>> Details;

        public PlayFabServiceException(PlayFabErrorCode code, string message, string field = null) : base(message)
        {
            Code = code;
            if (field != null)
            {
                Details = new Dictionary<string, List<string>> { [field] = new List<string> { message } };
            }
        }
    }

    internal static class PlayFabStandInService
    {
        private sealed class Account
        {
            public string PlayFabId;
            public string Email;
            public string Username;
            public string DisplayName;
            public string Salt;
            public string PasswordHash;
            public DateTime Created;
            public uint DataVersion;
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        }

        private sealed class Store
        {
            public List<Account> Accounts = new List<Account>();
        }

        private static readonly Queue<Action> callbacks = new Queue<Action>();
        private static bool hooked;

        internal static string Current;

        private static string StorePath => Path.Combine(Application.persistentDataPath, "playfab-standin.json");

        // Does the work now, answers in the next frame.
        internal static void Call<TResult>(string endpoint, object customData, Action<TResult> onResult, Action<PlayFabError> onError, Func<TResult> work)
            where TResult : PlayFabResultCommon
        {
            Action answer;
            try
            {
                // Only PlayFabServiceException becomes an error callback; any other exception,
                // such as a file error in Load or Save, leaves the API call at once, where the
                // real SDK would report a failed request through errorCallback.
                var result = work();
                result.CustomData = customData;
                answer = () => onResult?.Invoke(result);
            }
            catch (PlayFabServiceException e)
            {
                var error = new PlayFabError
                {
                    ApiEndpoint = endpoint, HttpCode = 400, HttpStatus = "BadRequest", Error = e.Code,
                    ErrorMessage = e.Message, ErrorDetails = e.Details, CustomData = customData
                };
                answer = () => onError?.Invoke(error);
            }
            if (!hooked)
            {
                hooked = true;
                Player.FrameStart += () =>
                {
                    var count = callbacks.Count;
                    for (var i = 0; i < count; i++)
                    {
                        try
                        {
                            callbacks.Dequeue()();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                };
            }
            callbacks.Enqueue(answer);
        }

        private static Store Load()
        {
            try
            {
                return File.Exists(StorePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath)) ?? new Store() : new Store();
            }
            catch (JsonException)
            {
                return new Store();
            }
        }

        private static void Save(Store store)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(store, Formatting.Indented));
        }

        private static string Hash(string password, string salt) => Convert.ToBase64String(
            Rfc2898DeriveBytes.Pbkdf2(password ?? "", Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));

        private static string NewId(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal static RegisterPlayFabUserResult Register(RegisterPlayFabUserRequest request)
        {
            var requireBoth = request.RequireBothUsernameAndEmail ?? true;
            if (string.IsNullOrEmpty(request.Email) && (requireBoth || string.IsNullOrEmpty(request.Username)))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidParams, "Email address is required.", "Email");
            }
            if (requireBoth && string.IsNullOrEmpty(request.Username))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidParams, "Username is required.", "Username");
            }
            if (!string.IsNullOrEmpty(request.Email) && !Regex.IsMatch(request.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidEmailAddress, "Email address is not valid.", "Email");
            }
            if (!string.IsNullOrEmpty(request.Username) && !Regex.IsMatch(request.Username, "^[A-Za-z0-9]{3,20}$"))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidUsername, "Username must be 3 to 20 letters or digits.", "Username");
            }
            if (request.Password == null || request.Password.Length < 6 || request.Password.Length > 100)
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidPassword, "Password must be between 6 and 100 characters.", "Password");
            }
            if (request.DisplayName != null && (request.DisplayName.Trim().Length < 3 || request.DisplayName.Length > 25))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidParams, "Display name must be between 3 and 25 characters.", "DisplayName");
            }
            var store = Load();
            if (!string.IsNullOrEmpty(request.Email) && store.Accounts.Any(a => Same(a.Email, request.Email)))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available", "Email");
            }
            if (!string.IsNullOrEmpty(request.Username) && store.Accounts.Any(a => Same(a.Username, request.Username)))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.UsernameNotAvailable, "Username not available", "Username");
            }
            if (!string.IsNullOrEmpty(request.DisplayName) && store.Accounts.Any(a => Same(a.DisplayName, request.DisplayName)))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.NameNotAvailable, "Name not available", "DisplayName");
            }
            var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            var account = new Account
            {
                PlayFabId = NewId(8), Email = request.Email, Username = request.Username, DisplayName = request.DisplayName,
                Salt = salt, PasswordHash = Hash(request.Password, salt), Created = DateTime.UtcNow
            };
            store.Accounts.Add(account);
            Save(store);
            Current = account.PlayFabId;
            return new RegisterPlayFabUserResult
            {
                PlayFabId = account.PlayFabId, SessionTicket = NewId(16), Username = account.Username
            };
        }

        internal static LoginResult Login(LoginWithEmailAddressRequest request)
        {
            var account = Load().Accounts.FirstOrDefault(a => Same(a.Email, request.Email));
            if (account == null)
            {
                throw new PlayFabServiceException(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            if (!CryptographicOperations.FixedTimeEquals(
                    Convert.FromBase64String(account.PasswordHash), Convert.FromBase64String(Hash(request.Password, account.Salt))))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password");
            }
            Current = account.PlayFabId;
            // NewlyCreated stays false, and LastLoginTime is the current time, whereas the real
            // service reports the player's previous login there.
            return new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = NewId(16), LastLoginTime = DateTime.UtcNow };
        }

        // No mail leaves this machine: an account with that address is all the stand-in checks.
        internal static SendAccountRecoveryEmailResult Recover(SendAccountRecoveryEmailRequest request)
        {
            if (!Load().Accounts.Any(a => Same(a.Email, request.Email)))
            {
                throw new PlayFabServiceException(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            return new SendAccountRecoveryEmailResult();
        }

        private static Account Owner(Store store, string playFabId = null)
        {
            if (Current == null)
            {
                throw new PlayFabServiceException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            }
            var id = string.IsNullOrEmpty(playFabId) ? Current : playFabId;
            return store.Accounts.FirstOrDefault(a => a.PlayFabId == id)
                ?? throw new PlayFabServiceException(PlayFabErrorCode.AccountNotFound, "User not found");
        }

        internal static UpdateUserDataResult UpdateData(UpdateUserDataRequest request)
        {
            var store = Load();
            var account = Owner(store);
            foreach (var pair in request.Data ?? new Dictionary<string, string>())
            {
                if (pair.Value == null)
                {
                    account.Data.Remove(pair.Key);
                }
                else
                {
                    account.Data[pair.Key] = new UserDataRecord
                    {
                        Value = pair.Value, LastUpdated = DateTime.UtcNow, Permission = request.Permission ?? UserDataPermission.Private
                    };
                }
            }
            foreach (var key in request.KeysToRemove ?? new List<string>())
            {
                account.Data.Remove(key);
            }
            account.DataVersion++;
            Save(store);
            return new UpdateUserDataResult { DataVersion = account.DataVersion };
        }

        internal static GetUserDataResult GetData(GetUserDataRequest request)
        {
            // IfChangedFromDataVersion is ignored, so data comes back even when the version is
            // unchanged. Records are not filtered by Permission, so another player's Private keys
            // are returned too, where the real service gives only Public ones.
            var account = Owner(Load(), request.PlayFabId);
            var data = account.Data
                .Where(p => request.Keys == null || request.Keys.Contains(p.Key))
                .ToDictionary(p => p.Key, p => p.Value);
            return new GetUserDataResult { Data = data, DataVersion = account.DataVersion };
        }
    }
}

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private, Public
    }

    public class PlayFabResultCommon
    {
        public object CustomData;
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
    }

    public class RegisterPlayFabUserRequest
    {
        public string DisplayName;
        public string Email;
        public string Password;
        public bool? RequireBothUsernameAndEmail;
        public string TitleId;
        public string Username;
    }

    public class RegisterPlayFabUserResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public string Username;
    }

    public class LoginWithEmailAddressRequest
    {
        public string Email;
        public string Password;
        public string TitleId;
    }

    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
        public DateTime? LastLoginTime;
    }

    public class SendAccountRecoveryEmailRequest
    {
        public string Email;
        public string EmailTemplateId;
        public string TitleId;
    }

    public class SendAccountRecoveryEmailResult : PlayFabResultCommon
    {
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult : PlayFabResultCommon
    {
        public uint DataVersion;
    }

    public class GetUserDataRequest
    {
        public List<string> Keys;
        public string PlayFabId;
        public uint? IfChangedFromDataVersion;
    }

    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
        public uint DataVersion;
    }
}
