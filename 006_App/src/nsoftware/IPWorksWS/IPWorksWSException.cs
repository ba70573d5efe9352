using System;
using App.Values;

namespace nsoftware.IPWorksWS{
	/// <summary>
	/// An error of the WebSocket component.
	/// </summary>
	[System.Serializable]
	public class IPWorksWSException : Exception {

		public IPWorksWSException() : base() {}

		public IPWorksWSException(string msg) : base(msg) {}

		public IPWorksWSException(string msg, Exception e) : base(msg, e) {}

		protected IPWorksWSException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		/// <summary>
		/// The component's error, its code kept in the message's inner ErrorInfo.
		/// </summary>
		internal IPWorksWSException(ErrorInfo e) : base(e.Message, e) {}
	}
}
