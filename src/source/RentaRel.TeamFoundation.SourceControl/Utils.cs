/*
 * Converts a Delphi date value, counted in days since the Delphi epoch with the fraction as time
 * of day, to a DateTime rounded to whole milliseconds.
 */
using System;
namespace RentaRel.TeamFoundation.SourceControl
{
	internal static class Utils
	{
		public static DateTime DelphiDateTimeConvert(double delphitime)
		{
			DateTime delphiEpoch = new DateTime(1899, 12, 30);

			return new DateTime(delphiEpoch.Ticks + (Int64)Math.Round(delphitime * TimeSpan.SecondsPerDay * TimeSpan.MillisecondsPerSecond) * TimeSpan.TicksPerMillisecond);
		}
	}
}
