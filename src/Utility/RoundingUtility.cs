using System;

namespace VALNEVIK.ARLive.PayrollEngine.Utility
{
	public class RoundingUtility
	{
		public static decimal Round(decimal number, int decimalPlaces)
		{
			return Math.Round(number, decimalPlaces, MidpointRounding.AwayFromZero);
		}

		public static decimal FloorToZero(decimal amount)
		{
			// Truncates toward zero, so -2.7 becomes -2 and 2.7 becomes 2.
			return amount < 0 ? -Math.Floor(Math.Abs(amount)) : Math.Floor(amount);
		}
	}
}
