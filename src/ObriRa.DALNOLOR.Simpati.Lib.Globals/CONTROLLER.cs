/*
 * Gives each supported controller or device family a numeric identifier, grouped loosely in
 * numeric bands. Several names share one value, so comparisons and switches cannot tell those
 * names apart.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    /// <summary>
    /// Stored as ushort, so every identifier must stay within 0 to 65535; the largest here is
    /// 44444.
    /// </summary>
    public enum CONTROLLER : ushort
    {
        //  special ControllerId
        CONTROLLER_MOPS = 10001,
        CONTROLLER_ISAR = 10002,  
        CONTROLLER_VRSU = 10003,
        CONTROLLER_ANAP = 10004,
        CONTROLLER_SBC = 10005,
        /// <summary>
        /// Source order is not numeric order: HIOKI at 10200 sits above FID at 10100, which is
        /// listed after it.
        /// </summary>
        CONTROLLER_HIOKI = 10200,
        
        // ControllerId for .NET managed chamber
        CONTROLLER_FID = 10100, // managed
        CONTROLLER_MOPS_MAN = 22000, // managed
        CONTROLLER_ISAR_MAN = 22001, // managed

        //  ControllerId for specialized equipment
        CONTROLLER_DMR = 20001,
        CONTROLLER_PRODICON = 28010,
        /// <summary>
        /// KEITHLEY_MULTI shares 29000 with CONTROLLER_SETRA470, so the two are equal as enum
        /// values.
        /// </summary>
        CONTROLLER_KEITHLEY_MULTI = 29000,
        CONTROLLER_AHLBORN = 29999,
        CONTROLLER_C2K = 33333,
        CONTROLLER_C3K = 44444,

        // ControllerId for implementung chambers
        CONTROLLER_MOPS_GATEWAY = 1,
        CONTROLLER_MOPS_MOPS = 2,

        /// <summary>
        /// Each HEX value is 20000 plus the number in its name, for example HEX15 is 20015.
        /// </summary>
        CONTROLLER_DMR_HEX0 =  20000,
        CONTROLLER_DMR_HEX1 =  20001,
        CONTROLLER_DMR_HEX2 =  20002,
        CONTROLLER_DMR_HEX3 =  20003,
        CONTROLLER_DMR_HEX4 =  20004,
        CONTROLLER_DMR_HEX5 =  20005,
        CONTROLLER_DMR_HEX6 =  20006,
        CONTROLLER_DMR_HEX7 =  20007,
        CONTROLLER_DMR_HEX8 =  20008,
        CONTROLLER_DMR_HEX9 =  20009,
        CONTROLLER_DMR_HEX15 = 20015,

        CONTROLLER_DMR_PI = 20100,

        CONTROLLER_STANGE_SE4XX = 21000,
        CONTROLLER_ENVIROMAT = 25000,
        CONTROLLER_ENVIRO_NAVI = 25010,

        // ControllerId for implementung chambers with drastic overlapping
        // ControllerId < 28000 for old MOPS controller unity
        CONTROLLER_SB1 = 28000,
        CONTROLLER_SB1_RAMCARD = 28001,

        CONTROLLER_PI2 = 28100,
        CONTROLLER_PI3 = 28101,

        CONTROLLER_QNX_PC_R = 28200,
        CONTROLLER_QNX_TS = 28201,

        CONTROLLER_EUROTHERM_2216 = 28400,
        CONTROLLER_EUROTHERM_900 = 28410,
        CONTROLLER_EUROTHERM_2604_3504 = 28420,

        CONTROLLER_ZPR = 28500,
        CONTROLLER_ZPG = 28510,
        CONTROLLER_AMR = 28520,
        CONTROLLER_ANAPROG = 28530,
        CONTROLLER_CTS = 28540,
        CONTROLLER_LAUDA_SR501REGLER = 28590,

        CONTROLLER_DICON_S = 28600,
        CONTROLLER_DICON_SM = 28601,
        CONTROLLER_DICON_Z = 28602,
        CONTROLLER_DICON_PRS = 28603,
        /// <summary>
        /// The DICON block spans 28600 to 28655, with a gap between the first four members and the
        /// last three.
        /// </summary>
        CONTROLLER_DICON_500 = 28640,
        CONTROLLER_DICON_501 = 28650,
        CONTROLLER_DICON_1001 = 28655,

        CONTROLLER_IMAGO_500 = 28660,

        CONTROLLER_DTRON_300 = 28670,

        CONTROLLER_SETRA470 = 29000,
        CONTROLLER_KPZ_WAAGEN = 29100,
        CONTROLLER_TOLEDO_BALANCES = 29110,
        CONTROLLER_SARTORIUS_WAAGE = 29150,
        CONTROLLER_SOLRAD_PYRANOMETER = 29160,
        CONTROLLER_LAUDA = 29170,
        CONTROLLER_HYGROFLEX = 29180,
        CONTROLLER_CERIDRY = 29190,
        CONTROLLER_DIPTRON = 29200,

        CONTROLLER_CB_A200 = 29210,     //Zenleria Box Analog 200,
        CONTROLLER_ELPRO = 29220,

        CONTROLLER_WUTWEBIO = 29250,

        CONTROLLER_TAUPUNKT = 29701,
        CONTROLLER_TAUPUNKT_MBW = 29702,

        CONTROLLER_FEUTRON = 34000,
        CONTROLLER_ESPEC = 34100,

        // new simpati 3
        CONTROLLER_SPIRALE3 = 34200,
    }
}
