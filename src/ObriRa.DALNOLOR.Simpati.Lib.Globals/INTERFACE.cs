namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    /// <summary>
    /// Chamber connection type.
    /// </summary>
    public enum INTERFACE
    {
        //  Interface, at which the chamber is connected
        SERIAL = 0,
        TCPIP = 1,
    }
}
