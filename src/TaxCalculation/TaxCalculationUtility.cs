/*
 * Stateless helpers shared by the tax calculators. They total taxable wages and final-pay lines
 * from an employee payment template, apply the raw tax formula for a tax table line, and adjust a
 * computed tax for rebates and extra tax. The only state is the read-only set of final-pay
 * descriptions. CalculateWithRebates calls CalculateRebates, and the other members stand alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.ARLive.PayrollEngine.TaxCalculation
{
    public class TaxCalculationUtility
    {
        /// <summary>
        /// These are matched against the category Description with the HashSet's default ordinal,
        /// case-sensitive comparer, so the text must match exactly.
        /// </summary>
        private static readonly ISet<string> FinalPayrollCategories = new HashSet<string>
        {"FP: Unused AL - ULT", "FP: AL Loading - ULT", "FP: Unused LSL - ULT"};

        public static decimal CalculateTotalTaxableWages(IEmployeePaymentTemplate employeePaymentTemplate,
            int[] associatedTaxPayrollCategoryIds)
        {
            var totalSalaryWage = PayrollCategory.GetTotalSalaryWage(employeePaymentTemplate, associatedTaxPayrollCategoryIds);
            var totalHourlyWage = PayrollCategory.GetTotalHourlyWage(employeePaymentTemplate, associatedTaxPayrollCategoryIds);
            var totalDeduction = PayrollCategory.GetTotalDeductions(employeePaymentTemplate, associatedTaxPayrollCategoryIds);
            var totalSuperannuationDeductionBeforeTax = PayrollCategory.GetTotalSuperannuationDeductionsBeforeTax(employeePaymentTemplate, associatedTaxPayrollCategoryIds);

            // Each helper gets the associated category ids, so only those lines count: salary plus
            // hourly wages, less deductions and superannuation taken before tax.
            return totalSalaryWage + totalHourlyWage -
                   totalDeduction - totalSuperannuationDeductionBeforeTax;
        }

        public static decimal GetTotalAmountOfFinalPayLines(
            IEmployeePaymentTemplate employeePaymentTemplate,
            int[] associatedTaxPayrollCategoryIds,
            IDictionary<int, IPayrollCategoryProjection> _payrollCategories)
        {
            var totalFinalPayAmount = default(decimal);
            var hourlyLines = PayrollCategory.GetHourlyWageLines(employeePaymentTemplate, associatedTaxPayrollCategoryIds);
            foreach (var line in hourlyLines)
            {
                var payrollCategory = _payrollCategories.GetPayrollCategoryById(line.HourlyWagesPayrollCategoryId);
                // Only hourly wage lines are scanned, so a final-pay category on any other kind of
                // line is not counted.
                if (FinalPayrollCategories.Contains(payrollCategory.Description))
                    totalFinalPayAmount += line.Amount.Value;
            }

            return totalFinalPayAmount;
        }

        public static decimal CalculateRawTaxAmount(decimal weeklyBasedSalary, ITaxTableProjection taxTable)
        {
            var taxLine = taxTable.GetLineByAmount(weeklyBasedSalary);
            // For example, a line with TaxRate 0.19 and TaxAmount 20 turns a salary of 500.99 into
            // 0.19 × 500.99 − 20 = 75.1881.
            return taxLine.TaxRate * weeklyBasedSalary - taxLine.TaxAmount;
        }

        public static decimal CalculateRebates(decimal totalPaysThisPay, decimal totalRebates, FrequencyOfPay payFrequency)
        {
            // The rebate is scaled to one pay by the frequency's RebatePercent and rounded to a
            // whole amount before it is multiplied by the number of pays.
            var rebate = (totalRebates * PayrollUtility.RebatePercent[payFrequency]).Round(0);
            return (rebate.Round(0) * totalPaysThisPay).Round(0);
        }

        public static decimal
            CalculateWithRebates(decimal taxAmount, decimal totalPaysThisPay, decimal totalRebates, FrequencyOfPay payFrequency)
        {
            var roundedTaxAmount = taxAmount.Round(0);
            // For example, a tax of 120.4 rounds to 120, and a rebate of 150 then gives 0 instead
            // of −30.
            var rebatesToDeduct = CalculateRebates(totalPaysThisPay, totalRebates, payFrequency);

            // Never show withholding tax less than 0
            return Math.Max(roundedTaxAmount - rebatesToDeduct, decimal.Zero);
        }

        public static decimal
            CalculateWithEmployeeExtraTax(decimal taxAmount, decimal extraTax, decimal totalWages, decimal totalPaysThisPay)
        {
            // The extra tax is per pay: 100 plus 15 over 2 pays gives 130, which wages of 120 cap
            // at 120. The zero floor is applied before the wage cap, so a negative totalWages is
            // what gets returned.
            taxAmount += extraTax * totalPaysThisPay;
            taxAmount = taxAmount.Round(2);
            taxAmount = Math.Max(taxAmount, decimal.Zero);

            // Never show withholding tax more than the wages
            return Math.Min(taxAmount, totalWages);
        }
    }
}
