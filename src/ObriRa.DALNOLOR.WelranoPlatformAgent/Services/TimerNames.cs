namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    /// <summary>
    /// The timer groups TimersService controls; all covers every group but benchmark.
    /// </summary>
    internal enum TimerNames
    {
        all,
        devices,
        events,
        cold,
        benchmark
    }
}
