/*
 * Supplies the current local and UTC time through an interface, so callers can be given a
 * substitute clock.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
        DateTime UtcNow { get; }
    }
}
