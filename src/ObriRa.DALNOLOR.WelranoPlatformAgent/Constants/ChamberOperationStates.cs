using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Constants
{
    /// <summary>
    /// Operating state bits of a chamber; Off, On and Run carry the values of Simpati's OP_STATE.
    /// CONNECTED takes the next free bit and is set while the chamber answers.
    /// </summary>
    [Flags]
    public enum ChamberOperationStates : ushort
    {
        Off = 0x0000,
        On = 0x0001,
        Run = 0x0002,
        CONNECTED = 0x0010
    }
}
