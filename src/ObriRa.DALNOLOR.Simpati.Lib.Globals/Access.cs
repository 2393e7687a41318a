/*
 * Names access rights as bit values to be combined and tested with bitwise operators; the enum
 * carries no Flags attribute.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum ACCESS
    {
        /// <summary>
        /// PASS_KEY 0x7F is the union of the seven bits 0x01 through 0x40, and PASS_NAME 0x14 is
        /// 0x04 plus 0x10.
        /// </summary>
        PASS_KEY = 0x7F, // 1111111  127
        PASS_NAME = 0x14,   //10100   20
        PASS_ERRQUIT = 0x01, // 00001   1
        PASS_AUTOSSM = 0x02, // 00010   2
        PASS_AUTOSS = 0x04,  // 00100  4
        PASS_PRG_GPH = 0x08, //001000  8
        PASS_PRG_TXT = 0x10, //0100     16
        PASS_PRG_DOWN = 0x20, //1000000   32
        PASS_MAN_SET = 0x40, //100000000   64
        PASS_MAN_LIM = 0x80, //1000000000  128
        PASS_MAN_REC = 0x100, //10000000000  256
        PASS_USE_SCEDULER = 0x200, //100000000000  512
        PASS_CHANGE_CONFIG = 0x400, //10000000000000  1024
        PASS_READ_DATA = 0x800, //100000000000000  2048

        /// <summary>
        /// This group reuses the values 0x01 to 0x10, so each name here compares equal to its
        /// counterpart above.
        /// </summary>
        PASS_TOOLSETUP = 0x01,      // 00001
        PASS_EX_DESK = 0x02,        // 00010
        PASS_EX_SYS = 0x04,         // 00100
        PASS_ELECTRONIC_SIGNATURES = 0x08, // 001000
        PASS_PRINT_PROTOCOLS = 0x10, // 010000

        PASS_SUPERUSER = 0x8000, // 1000000000000000  32768
        PASS_DEMOUSER = 0x4000, // 100000000000000  16384
    }
}
