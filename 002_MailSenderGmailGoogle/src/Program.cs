using System;
using System.IO;
using System.Xml.Serialization;
using WeldeRia.MK.SendMail.EASendMail;

namespace WeldeRia.MK.SendMail
{
    /// <summary>
    /// ProgramEASend.exe &lt;plik zlecenia&gt;: wysyła list opisany w pliku (Request, XML) i kończy się kodem 0 po sukcesie
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var log = new Log();
            if (args.Length < 1)
            {
                log.Error("Użycie: ProgramEASend.exe <plik zlecenia>");
                return 2;
            }

            Request request;
            try
            {
                using (var stream = File.OpenRead(args[0]))
                    request = (Request)new XmlSerializer(typeof(Request)).Deserialize(stream);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                log.Error("Nie można odczytać zlecenia " + args[0] + " - " + e.Message);
                return 2;
            }

            new MailSender { Log = log }.Send(request);
            log.Info("Status: " + log.Status);
            return log.Status == Status.Success ? 0 : 1;
        }
    }
}
