namespace SybeRel.PtpInterface.PtpConstants
{
    public enum CameraSupportType
    {
        Supported,
        Allowed,
        Unsupported,
        NotDetected
    }

    public enum ConnectionStatus
    {
        Connected,
        Disconnected
    }

    /// <summary>
    /// The default value (zero) stands for a manufacturer that is neither of these.
    /// </summary>
    public enum CameraManufacturerValues
    {
        Canon = 1,
        Nikon = 2
    }

    public enum MagnificationLevel
    {
        MagnificationFit,
        Magnification_100
    }

    public enum PtpResponseCode
    {
        PTP_RC_OK = 0x2001
    }

    /// <summary>
    /// PTP event codes. Other codes, such as capture complete (0x400D), pass through as numbers.
    /// </summary>
    public enum PtpEventType : ushort
    {
        Event_ObjectAdded = 0x4002,
        Event_ObjectRemoved = 0x4003
    }
}
