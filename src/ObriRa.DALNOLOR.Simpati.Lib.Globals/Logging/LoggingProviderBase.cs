/*
 * Holds the formatting shared by logging providers, leaving Log and SetThreadContextProperty
 * abstract.
 */
using System.Reflection;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging
{
    internal abstract class LoggingProviderBase : ILoggingProvider
    {
        public abstract void SetThreadContextProperty(string threadContextProperty, object value);
        public abstract void Log(LogLevel logLevel, string message, object context = null);

        protected string GetFullyQualifiedMethodName(MethodBase method)
        {
            // Produces names of the form Namespace.Type.Method.
            return method.DeclaringType.FullName + "." + method.Name;
        }

        protected string GetContextString(object context)
        {
            var contextName = context.GetType().Name;
            var serializedContext = context.ToString();
            // For a context of type Point whose ToString gives X=1, the result is Context Data
            // [Point]: X=1.
            return $"Context Data [{contextName}]: {serializedContext}";
        }
    }
}
