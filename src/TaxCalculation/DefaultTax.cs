/*
 * Works out withholding under the standard tax table. The wages are averaged per pay and restated
 * as a weekly amount, and that amount is looked up in the table. The weekly tax is then converted
 * back to the pay's frequency and multiplied by the number of pays. CalculateTax runs the two
 * private helpers in that order, with TaxCalculationUtility.CalculateRawTaxAmount between them.
 * The only state is the tax table given to the constructor.
 */
using System;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.ARLive.PayrollEngine.TaxCalculation
{
    public class DefaultTax
    {
        private readonly ITaxTableProjection _taxTable;

        public DefaultTax(ITaxTableProjection taxTable)
        {
            _taxTable = taxTable;
        }

        public decimal CalculateTax(decimal totalPaysThisPay, decimal totalWages, FrequencyOfPay payFrequency)
        {
            var rawTax = TaxCalculationUtility.CalculateRawTaxAmount(CalculateWeeklyBasedSalary(totalPaysThisPay, totalWages, payFrequency), _taxTable);
            // The weekly tax is rounded to zero decimal places before the frequency conversion, so
            // the rounding happens on the weekly figure, not on the per-period one.
            var totalTax = CalculateTaxBasedOnPayFrequency(rawTax.Round(0), payFrequency) * totalPaysThisPay;

            return totalTax;
        }

        private static decimal CalculateWeeklyBasedSalary(decimal totalPaysThisPay, decimal totalWages,
            FrequencyOfPay payFrequency)
        {
            // totalPaysThisPay must not be zero, because decimal division by zero throws.
            var averagedTaxableIncome = totalWages / totalPaysThisPay;
            if (payFrequency == FrequencyOfPay.Monthly)
            {
                // A monthly average ending in exactly .33 gets .01 added, so 4333.33 becomes
                // 4333.34 before the weekly conversion.
                var endsInThirtyThreeCents = averagedTaxableIncome - Math.Floor(averagedTaxableIncome) == .33m;
                averagedTaxableIncome = endsInThirtyThreeCents ? averagedTaxableIncome + .01m : averagedTaxableIncome;
            }

            var rawWeeklyEquivalent = averagedTaxableIncome * PayrollUtility.PaysPerYear[payFrequency] /
                                      PayrollUtility.PaysPerYear[FrequencyOfPay.Weekly];
            // Dropping the cents and adding .99 moves the salary to the top of its whole-unit
            // band: 1000.456 becomes 1000.99, and so does 1000.01.
            var weeklyBasedSalary = decimal.Truncate(rawWeeklyEquivalent) + .99m;
            return weeklyBasedSalary;
        }

        private static decimal CalculateTaxBasedOnPayFrequency(decimal weeklyBasedTaxAmount,
            FrequencyOfPay payFrequency)
        {
            // Reverses the weekly conversion made in CalculateWeeklyBasedSalary.
            var actualTaxAmountBasedOnPeriod = weeklyBasedTaxAmount * PayrollUtility.PaysPerYear[FrequencyOfPay.Weekly] /
                                               PayrollUtility.PaysPerYear[payFrequency];
            return actualTaxAmountBasedOnPeriod;
        }
    }
}
