using System;

namespace Bowser {

/// <summary>
/// Hands on controller connection changes to LocalPlayer in place of BowserXR's own callbacks.
/// </summary>
public class BowserXRConnectionCallbackSender {
    public event Action OnControllerLeftConnected;
    public event Action OnControllerLeftDisconnected;
    public event Action OnControllerRightConnected;
    public event Action OnControllerRightDisconnected;
}

}
