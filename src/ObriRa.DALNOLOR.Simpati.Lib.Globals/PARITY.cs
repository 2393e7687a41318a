namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    
    public enum PARITY: int
    {
        /// <summary>
        /// N is zero and therefore the default value of an unset PARITY.
        /// </summary>
        N = 0,
        O = 1,  //  Odd (ungerade)
        E = 2,  //  Even (gerade)
    }
    
}
