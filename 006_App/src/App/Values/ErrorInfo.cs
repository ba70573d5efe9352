using System;

namespace App.Values
{
    /// <summary>
    /// An error of the component: a numeric code with its message.
    /// </summary>
    internal class ErrorInfo : Exception
    {
        // The error code, such as 1117 for an action that needs a connection.
        internal readonly int Code;

        public ErrorInfo(int code, string message) : base(message)
        {
            Code = code;
        }

        public ErrorInfo(Exception inner) : this(inner, inner is ErrorInfo info ? info.Code : 1, inner.Message)
        {
        }

        public ErrorInfo(Exception inner, int code, string message) : base(message, inner)
        {
            Code = code;
        }

        // The message of this error.
        internal string w()
        {
            return Message;
        }

        // The message of any exception, for building another error's text.
        internal static string y(Exception error)
        {
            return error == null ? "" : error.Message;
        }
    }
}
