/*
 * Keeps one Allegro OAuth token per instance number, loaded lazily from and saved to a
 * DPAPI-encrypted file under the user's application data folder. Setting Instance drops the cached
 * token, so the next Token read loads that instance's file. Setting Token writes the file, or
 * deletes it when the value is null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using WeldeRia.MK.ECommerce.Generic;

namespace WeldeRia.MK.ECommerce.Allegro.Auth
{
    public interface IAllegroSecureStorage
    {
        int Instance { get; set; }

        OAuthTokenResponse Token { get; set; }
    }

    /// <summary>
    /// Token Allegro instancji, zaszyfrowany ProtectedData (DPAPI) w pliku w danych aplikacji użytkownika
    /// </summary>
    public class AllegroSecureStorage : IAllegroSecureStorage
    {
        private int instance;
        private OAuthTokenResponse token;
        /// <summary>
        /// True when token reflects the file for the current Instance; a null token with loaded
        /// true means there was no file.
        /// </summary>
        private bool loaded;

        public int Instance
        {
            get => instance;
            set
            {
                instance = value;
                // Reset so that reading Token after switching instances does not return the
                // previous instance's token.
                loaded = false;
            }
        }

        public OAuthTokenResponse Token
        {
            get
            {
                if (!loaded)
                {
                    // A missing file means no token rather than an error. A file encrypted by
                    // another Windows user cannot be decrypted under CurrentUser scope, and
                    // Unprotect throws.
                    token = File.Exists(FilePath)
                        ? Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(FilePath), null, DataProtectionScope.CurrentUser)).ReadObject<OAuthTokenResponse>()
                        : null;
                    loaded = true;
                }
                return token;
            }
            set
            {
                // The cache is updated before the file is touched, so if the write throws, the
                // in-memory token is already the new one.
                token = value;
                loaded = true;
                if (value == null)
                {
                    File.Delete(FilePath);
                    return;
                }
                // CreateDirectory does nothing when the folders already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllBytes(FilePath, ProtectedData.Protect(Encoding.UTF8.GetBytes(value.WriteObject()), null, DataProtectionScope.CurrentUser));
            }
        }

        /// <summary>
        /// Example: Instance 3 gives ApplicationData\WeldeRia\Allegro\3.token.
        /// </summary>
        private string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WeldeRia", "Allegro", Instance + ".token");
    }
}
