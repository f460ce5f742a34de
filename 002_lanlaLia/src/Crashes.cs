using System;

namespace lanlaLia
{
	public static class Crashes
	{
		/// <summary>
		/// Has an empty body, so calling it has no effect.
		/// </summary>
		internal static void TrackError(Exception e)
		{
		}
	}
}
