/*
 * Withholds a flat percentage of the wages: 2000 at a rate of 15 gives 300, rounded to zero
 * decimal places.
 */
using VALNEVIK.ARLive.PayrollEngine.Utility;

namespace VALNEVIK.ARLive.PayrollEngine.TaxCalculation
{
    internal class WithholdingVariationTax
    {
        public decimal CalculateTax(decimal totalWages, decimal withholdingVariationRate)
        {
            return (totalWages * withholdingVariationRate / 100).Round(0);
        }
    }
}
