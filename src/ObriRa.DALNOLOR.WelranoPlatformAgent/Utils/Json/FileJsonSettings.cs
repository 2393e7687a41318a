namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json
{
    /// <summary>
    /// Settings for JSON conversion with indented lines.
    /// </summary>
    class FileJsonSettings : DefaultJsonSettings
    {
        /// <summary>
        /// Only indentation differs from the defaults. The bug reporter uses these settings.
        /// </summary>
        public override bool IndentLines => true;
    }
}
