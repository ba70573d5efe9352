/*
 * Carries the name of one certificate store to an event handler, as a read-only value set
 * internally.
 */
using System;
using nsoftware.IPWorksWS;
namespace nsoftware.IPWorksWS {
public class CertmgrStoreListEventArgs : EventArgs{
  public string CertStore {
    get { return _CertStore; }
  }
  internal string _CertStore = null;
  
  internal string Charset = null;

  public CertmgrStoreListEventArgs() {}
}

}
