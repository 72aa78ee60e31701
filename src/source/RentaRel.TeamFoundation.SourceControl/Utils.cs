using System;
namespace RentaRel.TeamFoundation.SourceControl
{
	internal static class Utils
	{
		public static DateTime DelphiDateTimeConvert(double delphitime)
		{
			DateTime tmp = new DateTime(1899, 12, 30);

			tmp = new DateTime(tmp.Ticks + (Int64)Math.Round(delphitime * 86400 * 1000) * 10000); //10000 = Ticks per millisecond

			return tmp;
		}
	}
}
