using System;

namespace Tavern.Common
{
	public static class Util
	{
		/// <summary>
		/// Unix time in seconds.
		/// </summary>
		public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
	}
}
