/*
 * The commands a timer can be given, named start, stop and once.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal enum TimerOptions
    {
        start,
        stop,
        once
    }
}
