/// <summary>
/// Receives mouse input from InputManager; returning true consumes the event.
/// </summary>
public interface MouseInputReceiver
{
	bool ReceiveMouseButton(int mb, MouseButtonAction action);
	bool ReceiveMouseScroll(float scrollValue);
}
