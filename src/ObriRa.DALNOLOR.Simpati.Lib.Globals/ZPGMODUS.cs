namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    
    /// <summary>
    /// Every command is a separate bit, so several can be sent in one combined value. The archive
    /// functions use 0x0100 and 0x0200, between OFFSET and DOWNLOAD_POOL, so a new command needs an
    /// unassigned bit.
    /// </summary>
    public enum ZPGMODUS: int
    {
        PRG_MODE_EXTERN  = 0x0001, // Programmsteuerung wird von extern gesteuert.
        PRG_MODE_DOWNLOAD= 0x0002, // Die in der Pool enthaltenen Profile sind zum Laden bereit
        PRG_MODE_UPLOAD  = 0x0004, // Im Pool befinden sich die vorhandenen Profile. Diese Profile können gelesen werden.
        PRG_MODE_START   = 0x0008, // Programmsteuerung wird Profilprogramm starten.
        PRG_MODE_STOP    = 0x0010, // Programmsteuerung wird Profilprogramm stoppen.
        PRG_MODE_PAUSE   = 0x0020, // Programmsteuerung wird Profilprogramm unterbrechen (fort = false) bzw. fortsetzen (fort = true).
        PRG_MODE_FORT    = 0x0040, // Programmsteuerung wird Profilprogramm fortsetzen.
        PRG_MODE_OFFSET  = 0x0080,
        PRG_MODE_DOWNLOAD_POOL = 0x0400,

        ZPG_FUNK_ARCHIV_START = 0x0100, // Anweisung vom Archiv-Tool für die Kammer zum Starten einer Datensammlung
        ZPG_FUNK_ARCHIV_STOP = 0x0200,  // Anweisung vom Archiv-Tool zum Stoppen einer Datensammlung
 
        PRG_MODE_STARTED_WITH_DOWNLOAD = 0x1000 //  Programm wurde mit Download/Neu starten/RUN gestartet
    }
}
