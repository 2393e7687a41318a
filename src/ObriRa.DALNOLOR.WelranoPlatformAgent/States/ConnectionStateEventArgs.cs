/*
 * An event argument that carries one ConnectionState. It is set in the constructor and is
 * read-only afterwards.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Resources;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.States
{
    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionState ConnectionState { get; }

        public ConnectionStateEventArgs(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }
    }
}
