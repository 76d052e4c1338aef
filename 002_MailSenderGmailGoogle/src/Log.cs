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
}
