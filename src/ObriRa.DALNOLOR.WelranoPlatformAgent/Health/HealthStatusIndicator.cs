namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Health
{
    /// <summary>
    /// One named value of the agent's health, as the status API lists it.
    /// </summary>
    public class HealthStatusIndicator
    {
        public string Name { get; }
        public object Value { get; }

        public HealthStatusIndicator(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
