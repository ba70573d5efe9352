/*
 * Sealed ErrorInfo subtype that adds no members of its own.
 */
namespace App.Values
{
    internal sealed class NamedValue : ErrorInfo
    {
        /// <summary>
        /// Both arguments go unchanged to the ErrorInfo constructor.
        /// </summary>
        public NamedValue(int code, string inMessage) : base(code, inMessage) { }
    }
}
