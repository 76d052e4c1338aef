/*
 * Runs ProgramEASend.exe under mono as a separate process and checks its exit code, its standard
 * output and the HTTP requests recorded by Server. Each test instance first copies the test
 * binaries into its own temp folder, then writes a config there that sends Google authorization
 * and token calls to Server.Url, plus a one-line PDF to attach. Run serializes a Request to XML,
 * passes that file's path as the only argument, and sets BROWSER to a python script that follows
 * the sign-in redirects. The per-instance hash goes into every request and names the cache folder
 * that Dispose deletes along with the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Backend.Tests.Platforms;
using WeldeRia.MK.SendMail;
using Xunit;

namespace Backend.Tests.Mail
{
    /// <summary>
    /// ProgramEASend run from its start, as its users run it, against the sign-in stand-in.
    /// </summary>
    public class ProgramEASendTests : StandInTest
    {
        /// <summary>
        /// A new GUID per test instance, so each test copies the program into its own folder and no
        /// two runs share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ProgramEASend-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Sent as Request.Hash and also used by Dispose to find the matching folder under
        /// ApplicationData.
        /// </summary>
        private readonly string hash = Guid.NewGuid().ToString("N");

        public ProgramEASendTests()
        {
            Directory.CreateDirectory(folder);
            // Copies every dll next to the test binaries together with the exe, so the program
            // runs from the folder that holds its own .exe.config.
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(new[] { Path.Combine(bin, "ProgramEASend.exe") }))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            // Server.Url is put into the authorization and token URLs, so the program's whole
            // OAuth exchange reaches the test server and is recorded in Server.Requests.
            File.WriteAllText(Path.Combine(folder, "ProgramEASend.exe.config"), $@"<configuration><appSettings>
  <add key=""Google.ClientId"" value=""programeasend.apps.googleusercontent.com"" />
  <add key=""Google.ClientSecret"" value=""google-tajne"" />
  <add key=""Google.AuthorizationUrl"" value=""{Server.Url}/o/oauth2/v2/auth"" />
  <add key=""Google.TokenUrl"" value=""{Server.Url}/token"" />
</appSettings></configuration>");
            // Only a PDF header is written; the tests need the attachment path to exist, not to
            // hold a real document.
            File.WriteAllText(Path.Combine(folder, "faktura.pdf"), "%PDF-1.4");
        }

        public override void Dispose()
        {
            Directory.Delete(folder, true);
            // The run leaves data under this hash-named folder; removing it after each test keeps
            // the runs from piling up in the user profile.
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WeldeRia", "SendMail", hash);
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
            base.Dispose();
        }

        /// <summary>
        /// To holds two addresses separated by "; ", and the first test expects each as its own
        /// "to:" line in the output, so the program splits that list.
        /// </summary>
        private Request Mail(string login = "sklep@gmail.com") => new Request
        {
            Hash = hash, Login = login, From = login, FromDisplay = "Sklep#Kubek",
            To = "jan@kowalski.pl; ewa@nowak.pl", ToDisplay = "Jan#Kowalski", Cc = "biuro@kubek.pl", CcDisplay = "Biuro",
            Subject = "Faktura FV 1/11/2026", Body = "W załączniku faktura.", RequestDeliveryNotification = true,
            Attachments = { Path.Combine(folder, "faktura.pdf") }
        };

        /// <summary>Runs the program on a request file; the user's browser follows the sign-in redirects.</summary>
        private Tuple<int, string> Run(Request request)
        {
            // With a null request the path points at a file that is never written, which drives
            // the unreadable-request case with exit code 2.
            var requestFile = Path.Combine(folder, request == null ? "brak.xml" : "request.xml");
            if (request != null)
                using (var stream = File.Create(requestFile))
                    new XmlSerializer(typeof(Request)).Serialize(stream, request);
            // The exe path and the request path are both quoted so that a temp path with spaces
            // still arrives as two arguments.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(folder, "ProgramEASend.exe")}\" \"{requestFile}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["BROWSER"] = "python3 " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mail", "browser.py");
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, because waiting first could
                // block once the redirected pipe buffer fills.
                var output = process.StandardOutput.ReadToEnd();
                // Gives the process 60 seconds; a run stuck in sign-in fails the test instead of
                // hanging it.
                Assert.True(process.WaitForExit(60000));
                return Tuple.Create(process.ExitCode, output);
            }
        }

        [Fact]
        public void MailIsBuiltAfterSignInAndRefusedWithoutLicence()
        {
            var run = Run(Mail());
            // Exit code 1 even after sign-in: the mail is built and sending is attempted, but the
            // send is refused.
            Assert.Equal(1, run.Item1);
            foreach (var line in new[] { "to:jan@kowalski.pl", "to:ewa@nowak.pl", "cc:biuro@kubek.pl", "requestDeliveryNotification", "attach: ", "Sending mail",
                "Error: Zwrócony błąd - Invalid license code (<EASENDMAIL_LICENCE_CODE>)", "Status: Failed" })
                Assert.Contains(line, run.Item2);
            // login_hint carries the request's Login URL-encoded ("@" becomes %40), and exactly
            // one authorization and one token request mean a single sign-in.
            Assert.Single(Server.Requests, o => o.StartsWith("GET /o/oauth2/v2/auth?") && o.Contains("login_hint=sklep%40gmail.com"));
            Assert.Single(Server.Requests, o => o.StartsWith("POST /token"));

            // The refusal cleared the cached token: the next run signs in again.
            Assert.Equal(1, Run(Mail()).Item1);
            // A second authorization request after the second run shows that no token was reused
            // from the first run.
            Assert.Equal(2, Server.Requests.Count(o => o.StartsWith("GET /o/oauth2/v2/auth?")));
        }

        [Fact]
        public void DeniedSignInIsInterrupted()
        {
            // This login makes the sign-in end in a refusal, so the run stops as Interrupted
            // before any "Sending mail" line.
            var run = Run(Mail("odmowa@gmail.com"));
            Assert.Equal(1, run.Item1);
            Assert.Contains("Error: Anulowano", run.Item2);
            Assert.Contains("Status: Interrupted", run.Item2);
            Assert.DoesNotContain("Sending mail", run.Item2);
        }

        [Fact]
        public void MissingAttachmentOrRequestFileFails()
        {
            var mail = Mail();
            // Points the only attachment at a file that does not exist; the file error is reported
            // and nothing is sent.
            mail.Attachments[0] = Path.Combine(folder, "brak.pdf");
            var run = Run(mail);
            Assert.Equal(1, run.Item1);
            Assert.Contains("Error: Zwrócony błąd - Could not find file", run.Item2);
            Assert.DoesNotContain("Sending mail", run.Item2);

            var missing = Run(null);
            // A request file that cannot be read gives exit code 2, unlike the code 1 of the
            // failures above.
            Assert.Equal(2, missing.Item1);
            Assert.Contains("Nie można odczytać zlecenia", missing.Item2);
        }
    }
}
