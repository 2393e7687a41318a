/*
 * Read-only switches that choose how a JSON converter writes type names, property names, nulls and
 * indentation.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json
{
    public interface IJsonConverterSettings
    {
        bool IncludeTypeNames { get; }
        bool NamesAreCamelCase { get; }
        bool IgnoreNullValues { get; }
        bool IndentLines { get; }
    }
}
