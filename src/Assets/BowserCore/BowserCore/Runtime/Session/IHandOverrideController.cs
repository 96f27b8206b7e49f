namespace Bowser {

/// <summary>
/// Something that takes control of a hand from the controller for a while (see LocalPlayer.OverrideHandControl).
/// </summary>
public interface IHandOverrideController {
}

}
