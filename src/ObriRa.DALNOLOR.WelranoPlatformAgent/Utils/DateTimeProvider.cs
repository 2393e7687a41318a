/*
 * Puts the system clock behind IDateTimeProvider so that consumers receive the time through an
 * injected interface.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
	public class DateTimeProvider : IDateTimeProvider
	{
		public DateTime Now { get { return DateTime.Now; } }
		public DateTime UtcNow { get { return DateTime.UtcNow; } }
	}
}
