using App.Values;

namespace nsoftware.IPWorksWS {
/// <summary>
/// Where a certificate is kept.
/// </summary>
public enum CertStoreTypes {
  cstUser = 0
}

/// <summary>
/// A certificate with its private key, found by subject in a certificate store.
/// </summary>
public class Certificate {
  internal readonly CertificateEntry Entry;

  public Certificate(CertStoreTypes storeType, string store, string storePassword, string subject) {
    try {
      Entry = new CertificateEntry((int)storeType, store, storePassword, subject);
    } catch (ErrorInfo e) {
      throw new IPWorksWSException(e);
    }
  }
}

/// <summary>
/// The certificate manager component: holds the certificate chosen.
/// </summary>
public class Certmgr : System.ComponentModel.Component {
  public Certificate Cert { get; set; }
}
}
