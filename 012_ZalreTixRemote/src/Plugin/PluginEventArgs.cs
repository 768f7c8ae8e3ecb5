using System;

namespace ZalreTix.Remote.Plugin
{
    /// <summary>An error a configuration plug-in met, with the message to show.</summary>
    public class ErrorOccuredArgs : EventArgs
    {
        public ErrorOccuredArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>A message a configuration plug-in asks to show.</summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}

namespace ZalreTix.Common.Plugin
{
    /// <summary>An error of a server plug-in.</summary>
    public class ErrorMessageEventArgs : EventArgs
    {
        public ErrorMessageEventArgs(Exception exception, string message)
        {
            Exception = exception;
            Message = message;
        }

        public Exception Exception { get; private set; }
        public string Message { get; private set; }
    }
}
