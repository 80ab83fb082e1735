/// <summary>
/// Network time of events: how far a time stamp lies from now (negative when it is past).
/// </summary>
public class Timeline<T>
{
    public double RelativeTime(double timeStamp)
    {
        return timeStamp - PhotonNetwork.time;
    }
}
