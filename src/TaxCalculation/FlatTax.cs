/*
 * Applies the tax table to the whole wage amount with no per-pay averaging. The result is passed
 * through FloorToZero when the table's AlwaysRoundDown flag is set, and rounded to zero decimal
 * places otherwise.
 */
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.ARLive.PayrollEngine.TaxCalculation
{
    internal class FlatTax
    {
        private readonly ITaxTableProjection _taxTable;

        public FlatTax(ITaxTableProjection taxTable)
        {
            _taxTable = taxTable;
        }

        public decimal CalculateTax(decimal totalWages)
        {
            var rawTaxAmount = TaxCalculationUtility.CalculateRawTaxAmount(totalWages.FloorToZero(), _taxTable);

            var roundedTaxAmount = _taxTable.AlwaysRoundDown ? rawTaxAmount.FloorToZero() : rawTaxAmount.Round(0);
            return roundedTaxAmount;
        }
    }
}
