using System;
namespace RentaRel.TeamFoundation.SourceControl
{
	internal static class Utils
	{
		public static DateTime DelphiDateTimeConvert(double delphitime)
		{
			DateTime tmp = new DateTime(1899, 12, 30);

			tmp = new DateTime(tmp.Ticks + (Int64)(delphitime * 86400 * 10000000)); //10000000 = Ticks per second

			return tmp;
		}
	}
}
