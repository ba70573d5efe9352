/*
 * Defines the exception type for certificate-manager errors. Every constructor forwards to
 * IPWorksWSException, and serialization defers to the base class. The internal constructor builds
 * the exception from an ErrorInfo.
 */
using System;
using nsoftware.IPWorksWS;
using App.Values;

namespace nsoftware.IPWorksWS{
	[System.Serializable]
	public  class IPWorksWSCertmgrException : nsoftware.IPWorksWS.IPWorksWSException {

		public  IPWorksWSCertmgrException() : base() {}

		public  IPWorksWSCertmgrException(string msg) : base(msg) {}

		public  IPWorksWSCertmgrException(string msg, Exception e) : base(msg, e) {}

	 	/// <summary>
	 	/// Standard .NET deserialization constructor, used when an instance is rebuilt from
	 	/// SerializationInfo.
	 	/// </summary>
	 	protected IPWorksWSCertmgrException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :  base(info, context) {}

		/// <summary>
		/// Demands serialization-formatter permission before writing any state; the data written is
		/// whatever the base class records.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { base.GetObjectData(info, context); }
		internal IPWorksWSCertmgrException(ErrorInfo e) : base(e) {}
	}

}
