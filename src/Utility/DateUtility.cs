/*
 * Month helpers for a July-to-June year and for calendar quarters.
 */
using System;

namespace VALNEVIK.ARLive.PayrollEngine.Utility
{
	public static class DateUtility
	{
		/// <summary>
		/// July gives 0, December 5, January 6 and June 11.
		/// </summary>
		public static int ConvertMonthToIndex(DateTime paymentDate)
		{
			if (paymentDate.Month <= 6)
			{
				return paymentDate.Month + 5;
			}
			return paymentDate.Month - 7;
		}

		public static int GetFirstMonthOfQuarter(int month)
		{
			if (month <= 3)
			{
				return 1;
			}
			if (month <= 6)
			{
				return 4;
			}
			if (month <= 9)
			{
				return 7;
			}
			return 10;
		}
	}
}
