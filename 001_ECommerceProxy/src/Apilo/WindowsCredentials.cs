/*
 * Stores and reads secret text per target name as files encrypted with DPAPI for the current
 * Windows user. The constructor key is the extra entropy for every Protect and Unprotect call.
 * Text written under one key can therefore be read back only with the same key by the same user.
 * Each target has its own file, whose name comes from hashing the target.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WeldeRia.MK.ECommerce.Apilo
{
    /// <summary>
    /// Zapisane poufne dane (np. token) pod nazwą celu: zaszyfrowane ProtectedData (DPAPI) z kluczem,
    /// w pliku celu w danych aplikacji użytkownika
    /// </summary>
    public class WindowsCredentials
    {
        private readonly byte[] entropy;

        public WindowsCredentials(string key)
        {
            entropy = Encoding.UTF8.GetBytes(key ?? "");
        }

        public string Read(string target)
        {
            var path = PathOf(target);
            // A target with no file has nothing stored, so callers get null instead of an
            // exception.
            if (!File.Exists(path))
                return null;
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), entropy, DataProtectionScope.CurrentUser));
        }

        public void Write(string target, string user, string text)
        {
            var path = PathOf(target);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Existing content for the target is overwritten. CreateDirectory does nothing when
            // the folder already exists.
            File.WriteAllBytes(path, ProtectedData.Protect(Encoding.UTF8.GetBytes(text), entropy, DataProtectionScope.CurrentUser));
        }

        public void Delete(string target)
        {
            File.Delete(PathOf(target));
        }

        private static string PathOf(string target)
        {
            using (var sha = SHA256.Create())
            {
                // SHA-256 gives 32 bytes, which print as 64 uppercase hex characters once the
                // dashes are removed. The same target always maps to the same file name, and that
                // name has no path characters.
                var name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(target))).Replace("-", "");
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WeldeRia", "Credentials", name);
            }
        }
    }
}
