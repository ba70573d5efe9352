/*
 * Carries one key-container entry to an event handler: the container name, key type, algorithm id
 * and key length, all read-only and set internally.
 */
using System;
using nsoftware.IPWorksWS;
namespace nsoftware.IPWorksWS {
public class CertmgrKeyListEventArgs : EventArgs{
  public string KeyContainer {
    get { return _KeyContainer; }
  }
  internal string _KeyContainer = null;
  
  public int KeyType {
    get { return _KeyType; }
  }
  internal int _KeyType = 0;
  
  public string AlgId {
    get { return _AlgId; }
  }
  internal string _AlgId = null;
  
  public int KeyLen {
    get { return _KeyLen; }
  }
  internal int _KeyLen = 0;
  
  internal string Charset = null;

  public CertmgrKeyListEventArgs() {}
}

}
