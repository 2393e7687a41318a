namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    /// <summary>
    /// A periodic timer TimersService can start, stop and fire once on demand.
    /// </summary>
    internal interface IControllableTimer
    {
        void Start();
        void Stop();
        void FireOnce();
        bool Enabled { get; }
    }
}
