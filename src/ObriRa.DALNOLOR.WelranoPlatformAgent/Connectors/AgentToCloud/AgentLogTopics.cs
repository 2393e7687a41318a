namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud
{
    /// <summary>
    /// Logging module names of the cloud side; each becomes a log4net logger name.
    /// </summary>
    internal static class AgentLogTopics
    {
        internal const string Agent2Cloud = "Agent2Cloud";
        internal const string PlatformConnection = "PlatformConnection";
        internal const string D2CRegistration = "D2CRegistration";
        internal const string D2CMetadata = "D2CMetadata";
        internal const string D2CEvents = "D2CEvents";
        internal const string D2CRecordings = "D2CRecordings";
        internal const string PriorityMessageQueue = "PriorityMessageQueue";
    }
}
