/*
 * Opens a write-only file stream for a message handler, either truncating or appending, and
 * reports any failure to open it as an IOException.
 */
using System;      

namespace App.Values
{
    internal sealed class FileWriter : IMessageHandler
    {

        internal FileWriter(string path) : this(path, false) { }
        /// <summary>
        /// Sharing defaults to FileShare.None, so other opens of the file are refused while this
        /// stream is held.
        /// </summary>
        internal FileWriter(string path, bool append) : this(path, append, System.IO.FileShare.None) { }
        internal FileWriter(string path, bool append, System.IO.FileShare share)
        {
            try
            {
                sm = FileStreamFactory.y(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
            }
            catch (Exception e)
            {
                // Every exception is rewrapped with its message kept and the original as inner
                // exception.
                throw new System.IO.IOException(e.Message, e);
            }
        }
    }
}
