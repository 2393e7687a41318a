/*
 * Identifies an incident by its code plus an optional parameter, with value equality and a
 * readable string form, so it can serve as a dictionary key.
 */
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    public class AgentIncidentKey
    {
        public AgentIncidentCode IncidentCode { get; private set; }
        public string Parameter { get; private set; }

        public AgentIncidentKey(AgentIncidentCode incidentCode)
        {
            this.IncidentCode = incidentCode;
        }

        public AgentIncidentKey(AgentIncidentCode incidentCode, string parameter) : this(incidentCode)
        {
            this.Parameter = parameter;
        }

        public override string ToString()
        {
            // Example: a code with numeric value 5 and parameter "A" gives "5_<code name>_A"; with
            // no parameter the last part is left off.
            var result = $"{(int)IncidentCode}_{IncidentCode}";
            if (Parameter != null)
            {
                result += $"_{Parameter}";
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            return obj is AgentIncidentKey key &&
                   IncidentCode == key.IncidentCode &&
                   Parameter == key.Parameter;
        }

        public override int GetHashCode()
        {
            var hashCode = 1038799590;
            hashCode = hashCode * -1521134295 + IncidentCode.GetHashCode();
            // Both fields feed the hash, which matches Equals; the default comparer accepts a null
            // Parameter.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Parameter);
            return hashCode;
        }
    }
}
