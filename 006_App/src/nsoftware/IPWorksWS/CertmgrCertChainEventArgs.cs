/*
 * Carries one certificate of a chain to an event handler, exposed read-only with its subject,
 * issuer, serial number and trust values. The fields are set internally; CertEncoded is computed
 * on every read from CertEncodedB and Charset through EncodingHelper.
 */
using System;
using nsoftware.IPWorksWS;
namespace nsoftware.IPWorksWS {
public class CertmgrCertChainEventArgs : EventArgs{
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
  
  public int TrustStatus {
    get { return _TrustStatus; }
  }
  internal int _TrustStatus = 0;
  
  public int TrustInfo {
    get { return _TrustInfo; }
  }
  internal int _TrustInfo = 0;
  
  /// <summary>
  /// Used only by the CertEncoded getter; it stays null unless set internally.
  /// </summary>
  internal string Charset = null;

  public CertmgrCertChainEventArgs() {}
}

}
