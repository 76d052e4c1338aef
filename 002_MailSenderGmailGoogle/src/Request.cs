using System.Collections.Generic;

namespace WeldeRia.MK.SendMail
{
    /// <summary>
    /// Zlecenie wysyłki jednego listu, czytane z pliku XML
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Skrót konta nadawcy: pod nim jest zapamiętany token
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Konto Google, którym się logujemy
        /// </summary>
        public string Login { get; set; }

        public string From { get; set; }
        public string FromDisplay { get; set; } = "";
        public string To { get; set; }
        public string ToDisplay { get; set; } = "";
        public string Cc { get; set; }
        public string CcDisplay { get; set; } = "";
        public string Bcc { get; set; }
        public string BccDisplay { get; set; } = "";
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool RequestDeliveryNotification { get; set; }
        public List<string> Attachments { get; set; } = new List<string>();
    }

    public static class Receipients
    {
        /// <summary>
        /// Lista odbiorców rozdzielona przecinkami lub średnikami
        /// </summary>
        public static IEnumerable<string> Split(string recipients)
        {
            foreach (var recipient in (recipients ?? "").Split(',', ';'))
                if (!string.IsNullOrWhiteSpace(recipient))
                    yield return recipient.Trim();
        }
    }
}
