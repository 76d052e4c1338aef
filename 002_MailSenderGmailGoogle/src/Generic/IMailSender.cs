/*
 * Contract for a mail sender that logs progress and status through ILog.
 */
namespace WeldeRia.MK.SendMail.Generic
{
    interface IMailSender
    {
        ILog Log { set; }
        void Send(Request request);
    }
    interface ILog {
        Status Status { get; set; } 
        void Message(string text);
        void Error(string text);
        void Info(string text);
    }
}
