/// <summary>
/// Implemented by a panel's component that takes the payload handed to InterfaceManager.ShowScreen;
/// it is called right after the panel is instantiated, and only for a non-null payload.
/// </summary>
public interface IPayloadReceiver
{
    void ReceivedPayload(object payload);
}
