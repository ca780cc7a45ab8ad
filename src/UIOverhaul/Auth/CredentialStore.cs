/*
 * Keeps remembered login details in PlayerPrefs, with the email and password stored as Base64 of
 * their UTF-8 bytes and gated by a remember flag. Save sets the flag, Clear deletes both values
 * and resets it, and TryLoad decodes them only while the flag is on.
 */
using System;
using UnityEngine;

namespace UIOverhaul.Auth
{
    public static class CredentialStore
    {
        private const string KeyEmail = "cyviza_auth_email";
        private const string KeyPassword = "cyviza_auth_pass";
        private const string KeyRemember = "cyviza_auth_remember";

        /// <summary>
        /// Both the flag and the email key must be present. The password key is not checked, so a
        /// missing password reads as "" and decodes to an empty string.
        /// </summary>
        public static bool HasSavedCredentials => PlayerPrefs.GetInt(KeyRemember, 0) == 1
                                                  && PlayerPrefs.HasKey(KeyEmail);

        public static void Save(string email, string password)
        {
            PlayerPrefs.SetString(KeyEmail, ToBase64(email));
            PlayerPrefs.SetString(KeyPassword, ToBase64(password));
            PlayerPrefs.SetInt(KeyRemember, 1);
            // Writes to disk now rather than waiting for the application to quit.
            PlayerPrefs.Save();
        }

        public static bool TryLoad(out string email, out string password)
        {
            email = null;
            password = null;
            if (!HasSavedCredentials) return false;

            try
            {
                email = FromBase64(PlayerPrefs.GetString(KeyEmail, ""));
                password = FromBase64(PlayerPrefs.GetString(KeyPassword, ""));
                // Success needs only a non-empty email; an empty password is still returned as
                // loaded.
                return !string.IsNullOrEmpty(email);
            }
            catch
            {
                // Convert.FromBase64String throws on malformed text. Wiping the stored values here
                // means later calls fail fast at the flag check instead of throwing again.
                Clear();
                return false;
            }
        }

        public static void Clear()
        {
            PlayerPrefs.DeleteKey(KeyEmail);
            PlayerPrefs.DeleteKey(KeyPassword);
            PlayerPrefs.SetInt(KeyRemember, 0);
            PlayerPrefs.Save();
        }

        private static string ToBase64(string text)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }

        private static string FromBase64(string base64)
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
