/*
 * Sends a message through Gmail's web API using EASendMail and reports the outcome through the
 * assigned ILog. Send first asks a TokenProvider, built from the request hash, for an access token
 * for the request's login. It then configures an SmtpServer to use the web API protocol with
 * XOAUTH2, the sender address as user and the token as password. It builds the SmtpMail from the
 * request and sends it. Log must be assigned before Send is called, because every step writes to
 * it and sets its Status.
 */
using EASendMail;
using WeldeRia.MK.SendMail.Generic;
using WeldeRia.MK.SendMail.Google;
using System;
using System.Collections.Generic;

namespace WeldeRia.MK.SendMail.EASendMail
{
    class MailSender : IMailSender
    {
        private const string GOOGLE_API = "https://www.googleapis.com/upload/gmail/v1/users/me/messages/send?uploadType=media";
        
        private const string LICENCE_CODE = "<EASENDMAIL_LICENCE_CODE>";

        public ILog Log { get; set; }

        public void Send(Request request)
        {
            Log.Info("Requesting token");
            TokenProvider tokenProvider = new TokenProvider(request.Hash);
            try
            {
                string accessToken = tokenProvider.GetAccessToken(request.Login, false);
                // A null token ends the send as Interrupted, before any server or message is
                // created.
                if (accessToken == null)
                {
                    Log.Status = Status.Interrupted;
                    Log.Error("Anulowano");
                    return;
                }

                Log.Info("Creating SMTP server");
                SmtpServer oServer = new SmtpServer(GOOGLE_API);
                oServer.Protocol = ServerProtocol.WebApi;
                oServer.ConnectType = SmtpConnectType.ConnectSSLAuto;
                oServer.AuthType = SmtpAuthType.XOAUTH2;
                oServer.User = request.From;
                oServer.Password = accessToken;
                Log.Info("Creating message");
                var oMail = CreateMessage(request);

                Log.Info("Creating SMTP client");
                SmtpClient oSmtp = new SmtpClient();

                Log.Info("Sending mail");
                oSmtp.SendMail(oServer, oMail);

                Log.Info("Sent");
                Log.Status = Status.Success;
            }
            catch (Exception ep)
            {
                // Any exception from getting the token, building the message or sending it lands
                // here; the provider's token is cleared and the status becomes Failed.
                tokenProvider.ClearAccessToken();

                Log.Status = Status.Failed;
                Log.Error("Zwrócony błąd - " + ep.Message);
            }
        }

        private SmtpMail CreateMessage(Request request)
        {
            SmtpMail message = new SmtpMail(LICENCE_CODE);
            message.TextBody = request.Body;

            // To is always split, while Cc and Bcc below are skipped when null or empty.
            foreach (var item in CreateMailAddresses("to", request.To, request.ToDisplay))
                message.To.Add(item);

            if (!string.IsNullOrEmpty(request.Cc))
                foreach (var item in CreateMailAddresses("cc", request.Cc, request.CcDisplay))
                    message.Cc.Add(item);

            if (!string.IsNullOrEmpty(request.Bcc))
                foreach (var item in CreateMailAddresses("bcc", request.Bcc, request.BccDisplay))
                message.Bcc.Add(item);

            Log.Info("subject:" + request.Subject);
            message.Subject = request.Subject;
            message.From = CreateMailAddress("from", request.From, request.FromDisplay);
            if (request.RequestDeliveryNotification)
            {
                Log.Info("requestDeliveryNotification");
                // With delivery notification on, ReturnPath reuses the sender address and display
                // name, and a read receipt is requested.
                message.ReturnPath = CreateMailAddress("returnReceiptTo", request.From, request.FromDisplay);
                message.ReadReceipt = true;
            }

            // A null Attachments collection makes this foreach throw, which Send reports as
            // Failed.
            foreach (var file in request.Attachments)
            {
                Log.Info("attach: " + file);
                message.AddAttachment(file);
            }

            Log.Info("Create message");
            return message;
        }

        private IEnumerable<MailAddress> CreateMailAddresses(string type, string recipients, string display)
        {
            var recs = new List<MailAddress>();
            // Every address split from one field shares the same display name: two addresses in To
            // both show ToDisplay.
            foreach (string recipient in Receipients.Split(recipients))
                recs.Add(CreateMailAddress(type, recipient, display));
            return recs;
        }

        private MailAddress CreateMailAddress(string type, string recipient, string display)
        {
            Log.Info(type + ":" + recipient);
            Log.Info(type + "Display:" + display);
            // '#' in the display name becomes a space, so "John#Smith" shows as "John Smith". The
            // address is trimmed and its double quotes become single quotes. A null display name
            // throws here.
            return new MailAddress(display.Replace('#', ' '), recipient.Trim().Replace('"', '\''));
        }
    }
}
