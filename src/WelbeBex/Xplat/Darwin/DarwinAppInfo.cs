/*
 * Base app info for Apple platforms: Name, DisplayName and Version throw
 * PlatformNotSupportedException unless overridden, and UserAgent comes from DefaultUserAgent.
 */
using System;

namespace WelbeBex.Xplat.Darwin
{
	public abstract class DarwinAppInfo : IAppInfo
	{
		public virtual string Name { get { throw new PlatformNotSupportedException (); } }

		public virtual string DisplayName { get { throw new PlatformNotSupportedException (); } }

		public virtual Version Version { get { throw new PlatformNotSupportedException (); } }

		public virtual string UserAgent { get { return this.DefaultUserAgent(); } }
	}
}
