namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json
{
    /// <summary>
    /// Settings for JSON conversion refer to default properties only.
    /// </summary>
    class DefaultJsonSettings : IJsonConverterSettings
    {
        /// <summary>
        /// Everything is off: names keep their C# casing, nulls are written, no type names are
        /// added and output stays on one line.
        /// </summary>
        public virtual bool IncludeTypeNames => false;
        public virtual bool NamesAreCamelCase => false;
        public virtual bool IgnoreNullValues => false;
        public virtual bool IndentLines => false;
    }
}
