using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Constants
{
    /// <summary>
    /// Operating mode bits of a chamber; the values are those of Simpati's OP_MODE, so a raw mode
    /// word can be cast to this type.
    /// </summary>
    [Flags]
    public enum ChamberOperationModes : ushort
    {
        Manual = 0x0002,
        Auto = 0x0004,
        Paused = 0x0008,
        WaitingForStart = 0x0020
    }
}
