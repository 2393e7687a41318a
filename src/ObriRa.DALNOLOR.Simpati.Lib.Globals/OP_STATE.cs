/*
 * Operating states stored as ushort: OFF is zero, and each other member is one distinct bit.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    
    
    public enum OP_STATE: ushort
    {
        CHB_STS_OFF = 0x0000,
        CHB_STS_ON = 0x0001,
        CHB_STS_RUN = 0x0002,
        CHB_STS_WARN = 0x0004,
        CHB_STS_ERROR = 0x0008,
    }
    
    
}
