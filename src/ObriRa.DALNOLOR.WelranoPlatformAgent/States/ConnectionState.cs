/*
 * The two states of a connection, with Disconnected as the enum's default value.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.States
{
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }
}
