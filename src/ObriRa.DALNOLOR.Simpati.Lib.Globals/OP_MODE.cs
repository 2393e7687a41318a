namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    
    /// <summary>
    /// Each value is a single bit of the 16-bit ushort, so modes can be OR-ed and tested with a
    /// mask. Assigning a value that reuses a taken bit would make two modes indistinguishable.
    /// </summary>
    public enum OP_MODE: ushort
    {
        CHB_MODE_DATAL = 0x0001,
        CHB_MODE_MANUAL = 0x0002,
        CHB_MODE_AUTO = 0x0004,
        CHB_MODE_PAUSE = 0x0008,
        CHB_MODE_BUSY = 0x0010,
        CHB_MODE_WAITFORSTART = 0x0020,
        CHB_MODE_PRGEXTERN = 0x1000,
        CHB_MODE_REMOTE = 0x2000,
        CHB_MODE_LOGOFF = 0x4000,   //  logoff: nur ein bislang nicht verwendeter Bitwert wird benutzt.
        CHB_MODE_CONTR_INTERN = 0x8000,
        
        //  extra LOCK Modus orthogonal zu den Betriebszustaenden
        CHB_MODE_LOCK = 0x0100,
        
        // Alle Werte unterscheiden sich nur durch ein Bit und sind damit orthogonale Grundzustände.
    }
    
    
}
