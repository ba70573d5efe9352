using System.ComponentModel;

namespace nsoftware.IPWorksWS {
/// <summary>
/// The WebSocket forwarding component as placed on a form.
/// </summary>
public class Wsproxy : Component {
  public Wsproxy(IContainer container) {
    container?.Add(this);
  }

  public string About { get; set; } = "";
}
}
