// Stand-in for the maker's API (VALNEVIK.Huxley.API.Extensions), which can't be had: the lookups
// on pay templates, payroll categories and tax tables that the engine calls.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.API.Extensions
{
    public static class PayrollExtensions
    {
        /// <summary>
        /// The first financial line whose own payroll category id is the one given, else null.
        /// </summary>
        public static IEmployeePaymentTemplateFinancialLine GetEmployeePaymentTemplateFinancialLine(this IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId)
        {
            return employeePaymentTemplate.Lines.OfType<IEmployeePaymentTemplateFinancialLine>()
                .FirstOrDefault(l => GetPayrollCategoryId(l) == payrollCategoryId);
        }

        private static int? GetPayrollCategoryId(IEmployeePaymentTemplateFinancialLine line)
        {
            switch (line)
            {
                case IEmployeePaymentTemplateHourlyWagesLine l: return l.HourlyWagesPayrollCategoryId;
                case IEmployeePaymentTemplateLine l: return l.PayrollCategoryId;
                case IEmployeePaymentTemplateDeductionLine l: return l.DeductionPayrollCategoryId;
                case IEmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine l: return l.SuperannuationDeductionBeforeTaxPayrollCategoryId;
                case IEmployeePaymentTemplateSuperannuationDeductionAfterTaxLine l: return l.SuperannuationDeductionAfterTaxPayrollCategoryId;
                case IEmployeePaymentTemplateSuperannuationExpenseLine l: return l.SuperannuationExpensePayrollCategoryId;
                case IEmployeePaymentTemplateExpenseLine l: return l.ExpensePayrollCategoryId;
                case IEmployeePaymentTemplateTaxLine l: return l.TaxPayrollCategoryId;
                default: return null;
            }
        }

        /// <summary>
        /// The categories worked out from this one: those that calculate or limit on it, and, for
        /// an hourly wage that adjusts the base and is not itself a default wage, the default
        /// salary and hourly wage categories.
        /// </summary>
        public static IEnumerable<int> DependentPayrollCategoryIds(this IPayrollCategoryProjection payrollCategory,
            IList<IPayrollCategoryProjection> payrollCategories, IPayrollSettingsProjection payrollSettings)
        {
            var result = payrollCategories
                .Where(c => c.AssociatedCalculationPayrollCategoryIds.Contains(payrollCategory.Id) ||
                            c.AssociatedLimitPayrollCategoryIds.Contains(payrollCategory.Id))
                .Select(c => c.Id);

            var defaultWageIds = new[] { payrollSettings.DefaultSalaryWagesPayrollCategoryId, payrollSettings.DefaultHourlyWagesPayrollCategoryId };
            if (payrollCategory.Type == PayrollCategoryType.Wage && payrollCategory.WageType == WagePayrollCategoryType.HourlyWage &&
                payrollCategory.AutoAdjustBase == true && !defaultWageIds.Contains(payrollCategory.Id))
            {
                result = result.Union(defaultWageIds);
            }
            return result.ToList();
        }

        /// <summary>
        /// The first line whose upper earnings bound is above the amount, else the last line.
        /// </summary>
        public static TaxTableLine GetLineByAmount(this ITaxTableProjection taxTable, decimal amount)
        {
            return taxTable.Lines.FirstOrDefault(l => amount < l.UpperEarningsBound) ?? taxTable.Lines.Last();
        }

        public static bool IsInHighestTaxBracket(this ITaxTableProjection taxTable, decimal amount)
        {
            return taxTable.GetLineByAmount(amount) == taxTable.Lines.Last();
        }

        public static bool UseWithholdingVariation(this ITaxTableProjection taxTable)
        {
            return taxTable.Description == "Withholding Variation";
        }
    }
}
