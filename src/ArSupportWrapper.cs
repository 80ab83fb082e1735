using GoogleARCore;

/// <summary>
/// Whether this device can run AR mode: ARCore's session reports no error.
/// </summary>
public class ArSupportWrapper
{
    private static readonly ArSupportWrapper arSupportWrapper = new ArSupportWrapper();

    public static ArSupportWrapper Instance()
    {
        return arSupportWrapper;
    }

    public bool ArIsSupported()
    {
        return !Session.Status.IsError();
    }
}
