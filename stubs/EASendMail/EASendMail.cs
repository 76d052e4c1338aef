// Replacement for the EASendMail component (not served by any registry): only the members that
// ProgramEASend's MailSender calls. Its licence check stays in force: no licence code can be validated here,
// so SendMail refuses every message, as EASendMail does for a code it does not accept.
using System;
using System.Collections.Generic;
using System.IO;

namespace EASendMail
{
    public enum ServerProtocol
    {
        SMTP,
        ExchangeEWS,
        ExchangeWebDav,
        WebApi
    }

    public enum SmtpConnectType
    {
        ConnectNormal,
        ConnectSSLAuto,
        ConnectSTARTTLS,
        ConnectDirectSSL,
        ConnectTryTLS
    }

    public enum SmtpAuthType
    {
        AuthAuto,
        AuthLogin,
        AuthNtlm,
        AuthCramMd5,
        AuthPlain,
        AuthMsn,
        XOAUTH2
    }

    public class SmtpServer
    {
        public SmtpServer(string server)
        {
            Server = server;
        }

        public string Server { get; }
        public ServerProtocol Protocol { get; set; }
        public SmtpConnectType ConnectType { get; set; }
        public SmtpAuthType AuthType { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public class MailAddress
    {
        public MailAddress(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Address : $"\"{Name}\" <{Address}>";
    }

    public class Attachment
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }
    }

    public class SmtpMail
    {
        public SmtpMail(string licenseCode)
        {
            LicenseCode = licenseCode;
        }

        public string LicenseCode { get; }
        public string Subject { get; set; }
        public string TextBody { get; set; }
        public MailAddress From { get; set; }
        public MailAddress ReturnPath { get; set; }
        public bool ReadReceipt { get; set; }
        public List<MailAddress> To { get; } = new List<MailAddress>();
        public List<MailAddress> Cc { get; } = new List<MailAddress>();
        public List<MailAddress> Bcc { get; } = new List<MailAddress>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        /// <summary>Reads the file into the message; a missing file throws.</summary>
        public Attachment AddAttachment(string fileName)
        {
            var attachment = new Attachment { Name = Path.GetFileName(fileName), Content = File.ReadAllBytes(fileName) };
            Attachments.Add(attachment);
            return attachment;
        }
    }

    public class SmtpClient
    {
        public void SendMail(SmtpServer server, SmtpMail mail)
        {
            if (server == null || mail == null)
                throw new ArgumentNullException(server == null ? nameof(server) : nameof(mail));
            throw new InvalidOperationException("Invalid license code (" + mail.LicenseCode + "): EASendMail refuses to send without a valid licence.");
        }
    }
}
