using System;
using WeldeRia.MK.SendMail.Generic;

namespace WeldeRia.MK.SendMail
{
    public enum Status
    {
        Failed,
        Success,
        Interrupted,
    }

    enum LogLevel { 
        Info, 
        Message, 
        Error 
    }

    /// <summary>
    /// Dziennik na konsoli: każdy wiersz ze swoim poziomem
    /// </summary>
    class Log : ILog
    {
        /// <summary>
        /// This defaults to Failed, so a run that never sets a status counts as a failure.
        /// </summary>
        public Status Status { get; set; } = Status.Failed;

        public void Info(string text) => Write(LogLevel.Info, text);

        public void Message(string text) => Write(LogLevel.Message, text);

        public void Error(string text) => Write(LogLevel.Error, text);

        private static void Write(LogLevel level, string text)
        {
            // Timestamps use local time, and the level prints by enum name, as in "Info: Sent".
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level, text);
        }
    }
}
