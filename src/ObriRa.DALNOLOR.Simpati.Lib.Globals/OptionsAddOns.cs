namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    
    //# 1       Simpati Web (=IBase SimpatiWEB) ----> Simpati Online (=IPro)
    //# 2       SimTime Labs (=SimTime Labs)
    //# 3       Simpati+ (=SimpatiHFT+)
    //# 4       Simpati Online Services
    //# 5       Installationsmedium CDROM
    //# 6       Serviceverbund
    //# 7       Simpati Web (tatsächlich Simpati)
    //# 8       Option 8
    //# 9       Option 9
    //# 10       Option 10

    
    public enum OptionsAddOns: int
    {
        /// <summary>
        /// The values 1 to 10 match the numbered list above. Renumbering breaks that mapping.
        /// </summary>
        SimpatiWeb = 1,
        SimTimeLabs = 2,
        SimpatiPlus = 3,
        SimpatiOnline = 4,
        InstallationMediaCDROM = 5,
        ServiceContract = 6,
        Simpati = 7,
        Option8 = 8,
        Option9 = 9,
        Option10 = 10,
    }
    
    
}
