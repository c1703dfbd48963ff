/*
 * Decimal rounding extensions, including the final rounding in CalculateAmount.
 */
using System;

namespace VALNEVIK.ARLive.PayrollEngine.Utility
{
	public static class RoundingUtility
	{
		public static decimal Round(this decimal number, int decimalPlaces = 0)
		{
			// Midpoints go away from zero, so 2.345 to two places gives 2.35.
			return Math.Round(number, decimalPlaces, MidpointRounding.AwayFromZero);
		}

		public static decimal FloorToZero(this decimal amount)
		{
			// Truncates toward zero, so -2.7 gives -2.
			return amount < 0 ? -Math.Floor(Math.Abs(amount)) : Math.Floor(amount);
		}
	}
}
