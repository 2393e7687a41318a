/*
 * File JSON settings that also write type names, used by SimpatiMock's static converter.
 */
using Newtonsoft.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.SimpatiMock
{
    internal class SimpatiMockJsonSettings : FileJsonSettings
    {
        public override bool IncludeTypeNames => true;
    }
}
