/*
 * Carries one certificate from a certificate listing to an event handler. It exposes subject,
 * issuer, serial number and a private-key flag, all read-only. CertEncoded is derived on each read
 * from the raw bytes and Charset.
 */
using System;
using nsoftware.IPWorksWS;
namespace nsoftware.IPWorksWS {
public class CertmgrCertListEventArgs : EventArgs{
  public byte[] CertEncodedB {
    get { return _CertEncodedB; }
  }
  internal byte[] _CertEncodedB = null;
  
  public string CertEncoded {
    get { return App.Values.EncodingHelper.R(CertEncodedB, Charset); }
  }
  
  public string CertSubject {
    get { return _CertSubject; }
  }
  internal string _CertSubject = null;
  
  public string CertIssuer {
    get { return _CertIssuer; }
  }
  internal string _CertIssuer = null;
  
  public string CertSerialNumber {
    get { return _CertSerialNumber; }
  }
  internal string _CertSerialNumber = null;
  
  /// <summary>
  /// Defaults to false until it is set internally.
  /// </summary>
  public bool HasPrivateKey {
    get { return _HasPrivateKey; }
  }
  internal bool _HasPrivateKey = false;
  
  internal string Charset = null;

  public CertmgrCertListEventArgs() {}
}

}
