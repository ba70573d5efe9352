/*
 * Carries an error code and its description to an error event handler, with both values read-only
 * and set internally.
 */
using System;
using nsoftware.IPWorksWS;
namespace nsoftware.IPWorksWS {
public class CertmgrErrorEventArgs : EventArgs{
  public int ErrorCode {
    get { return _ErrorCode; }
  }
  internal int _ErrorCode = 0;
  
  public string Description {
    get { return _Description; }
  }
  internal string _Description = null;
  
  internal string Charset = null;

  public CertmgrErrorEventArgs() {}
}

}
