/*
 * Computes withholding where the tax-table bracket is chosen by the employee's year-to-date
 * taxable wages, but the bracket's rate is applied to the current per-pay wage. CalculateTax
 * builds the YTD figure from the register histories and truncates the per-pay average. It
 * multiplies that average by the bracket rate, rounds the result and multiplies by the number of
 * pays. YTD wages are the register totals of salary and hourly categories less pre-tax
 * superannuation. They only include the associated calculation category ids and registers that
 * belong to this employee's payroll details. Rounding depends on the same YTD figure: the highest
 * bracket uses FloorToZero, and the rest round to zero decimal places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.ARLive.PayrollEngine.TaxCalculation
{
    public class WorkingHolidayMakerTax
    {
        private readonly ITaxTableProjection _taxTable;
        private readonly IEmployeePayrollDetailProjection _employeePayrollDetails;
        /// <summary>
        /// Registers for any number of employees; GetEmployeePayrollHistory filters them to the
        /// current one by EmployeePayrollDetailsId.
        /// </summary>
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;

        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        /// <summary>
        /// Limits which categories' registers count toward YTD taxable wages.
        /// </summary>
        private readonly int[] _associatedCalculationPayrollCategoryIds;

        public WorkingHolidayMakerTax(
            ITaxTableProjection taxTable,
            IEmployeePayrollDetailProjection employeePayrollDetails,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            IDictionary<int, IPayrollCategoryProjection> payrollCategories,
            int[] associatedCalculationPayrollCategoryIds)
        {
            _taxTable = taxTable;
            _employeePayrollDetails = employeePayrollDetails;
            _payrollHistories = payrollHistories;
            _payrollCategories = payrollCategories;
            _associatedCalculationPayrollCategoryIds = associatedCalculationPayrollCategoryIds;
        }

        public decimal CalculateTax(decimal totalPaysThisPay, decimal totalWages)
        {
            var ytdTaxableWages = CalculateYtdTaxableWages();
            var payBasedSalary = CalculatePayBasedSalary(totalPaysThisPay, totalWages);
            var rawPayBasedTaxAmount = CalculateRawTaxAmountBasedOnYtd(payBasedSalary, ytdTaxableWages);
            var roundedPayBasedTaxAmount = RoundRawTaxAmount(ytdTaxableWages, rawPayBasedTaxAmount);
            // For example, a truncated per-pay wage of 833 at a rate of 0.15 gives 124.95. Outside
            // the highest bracket that rounds to 125; inside it, it goes through FloorToZero. The
            // result is then multiplied by the number of pays.
            return roundedPayBasedTaxAmount * totalPaysThisPay;
        }

        private decimal RoundRawTaxAmount(decimal ytdTaxableWages, decimal rawPayBasedTaxAmount)
        {
            return _taxTable.IsInHighestTaxBracket(ytdTaxableWages)
                ? rawPayBasedTaxAmount.FloorToZero()
                : rawPayBasedTaxAmount.Round(0);
        }

        private decimal CalculateYtdTaxableWages()
        {
            // Materialised once because the list is scanned three times below, once per category
            // type.
            var employeeHistories = GetEmployeePayrollHistory(_employeePayrollDetails.Id).ToList();
            var totalSalaryWage = GetYtdByPayrollCategoryType(employeeHistories, PayrollCategoryType.SalaryWage, _associatedCalculationPayrollCategoryIds);
            var totalHourlyWage = GetYtdByPayrollCategoryType(employeeHistories, PayrollCategoryType.HourlyWage, _associatedCalculationPayrollCategoryIds);
            var totalSuperannuationDeductionBeforeTax = GetYtdByPayrollCategoryType(employeeHistories, PayrollCategoryType.SuperannuationDeductionBeforeTax, _associatedCalculationPayrollCategoryIds);

            // Salary plus hourly wages less superannuation before tax, as in the current-pay
            // total; the result is floored before use.
            var totalTaxableWages = totalSalaryWage + totalHourlyWage -
                                    totalSuperannuationDeductionBeforeTax;
            return totalTaxableWages.FloorToZero();
        }

        private IEnumerable<IEmployeePayrollCategoryRegistersProjection> GetEmployeePayrollHistory(int employeePayrollDetailsId)
        {
            return _payrollHistories.Values.Where(r => r.EmployeePayrollDetailsId == employeePayrollDetailsId);
        }

        private PayrollCategoryType GetPayrollCategoryType(int payrollCategoryId)
        {
            var payrollCategory = _payrollCategories.GetPayrollCategoryById(payrollCategoryId);

            // A category that cannot be found is treated as having no type, so it matches no type
            // that is being summed. A wage category counts as a salary or hourly wage by its
            // WageType.
            if (payrollCategory?.Type == PayrollCategoryType.Wage)
                return payrollCategory.WageType == WagePayrollCategoryType.HourlyWage ? PayrollCategoryType.HourlyWage : PayrollCategoryType.SalaryWage;
            return payrollCategory?.Type ?? PayrollCategoryType.NoType;
        }

        private decimal GetYtdByPayrollCategoryType(
            IEnumerable<IEmployeePayrollCategoryRegistersProjection> employeeHistories,
            PayrollCategoryType type,
            IEnumerable<int> associatedPayrollCategoryIds)
            {
                // A register adds the sum of its monthly amounts only when its category is
                // associated and resolves to the requested type. Any other register adds zero, so
                // with no match the total is 0.
                return employeeHistories.Sum(register =>
                        associatedPayrollCategoryIds.Contains(register.PayrollCategoryId) &&
                        GetPayrollCategoryType(register.PayrollCategoryId) == type
                            ? register.Registers.Sum(month => month.Amount)
                            : decimal.Zero);
            }

        private decimal CalculateRawTaxAmountBasedOnYtd(decimal payBasedSalary, decimal taxableYtd)
        {
            // Only the bracket's rate is used; the line's TaxAmount is not subtracted as it is in
            // TaxCalculationUtility.CalculateRawTaxAmount.
            return _taxTable.GetLineByAmount(taxableYtd).TaxRate * payBasedSalary;
        }

        private static decimal CalculatePayBasedSalary(decimal totalPaysThisPay, decimal totalWages)
        {
            // The fraction is dropped: wages of 2500 over 3 pays give 833. totalPaysThisPay must
            // not be zero, because decimal division by zero throws.
            return decimal.Truncate(totalWages / totalPaysThisPay);
        }
    }
}
