using System;

namespace lanlaLia
{
	public static class Crashes
	{
		/// <summary>
		/// Records an exception nothing else caught in the app log.
		/// </summary>
		internal static void TrackError(Exception e)
		{
			SingletonCmd.Instance.BroadcastMsg("Unhandled exception: " + e);
		}
	}
}
