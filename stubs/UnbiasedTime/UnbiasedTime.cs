// Stand-in for the UnbiasedTime plug-in (a clock the user cannot move by changing the device's time):
// the device's clock.
using System;

public class UnbiasedTime
{
    public static UnbiasedTime Instance { get; } = new UnbiasedTime();

    public DateTime Now() { return DateTime.Now; }
}
