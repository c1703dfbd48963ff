/*
 * Computes the amount of one deduction payroll category for one employee's payment template within
 * a pay run. The constructor checks the run-wide inputs once. Each CalculateAmount call then looks
 * up the employee's payroll details and the category and stores them, with the template, in
 * instance fields that the private helpers read. The raw amount comes from one of three
 * calculation bases: fixed dollars, user entered, or a percentage of wages. That amount is passed
 * through the category's limit and then rounded to two decimal places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.ARLive.PayrollEngine.Utility;

namespace VALNEVIK.ARLive.PayrollEngine
{
    public class Deduction
    {
        private readonly IPayRun _payRun;
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;
        /// <summary>
        /// These three fields are per-call state set by CalculateAmount. The private helpers only
        /// work after it has assigned them.
        /// </summary>
        private IEmployeePaymentTemplate _employeePaymentTemplate;
        private IEmployeePayrollDetailProjection _employeePayrollDetails;
        private IPayrollCategoryProjection _deductionPayrollCategory;
        /// <summary>
        /// Converts the category's calculation-basis period, stored as a nullable int, into the
        /// shared period type used by the fixed-amount calculation. Hours is mapped here but
        /// Quarter is not, so a Quarter basis period would fail the lookup.
        /// </summary>
        private static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> DeductionToGlobalPeriodMapping =
            new Dictionary<int, PayrollUtility.StandardTimePeriods>
            {
                {(int) DeductionCalculationBasisPeriod.PayPeriod, PayrollUtility.StandardTimePeriods.PayPeriod},
                {(int) DeductionCalculationBasisPeriod.Month, PayrollUtility.StandardTimePeriods.Month},
                {(int) DeductionCalculationBasisPeriod.Year, PayrollUtility.StandardTimePeriods.Year},
                {(int) DeductionCalculationBasisPeriod.Hours, PayrollUtility.StandardTimePeriods.Hour}
            };
        /// <summary>
        /// The limit-period counterpart of the mapping above. It maps Quarter but not Hours,
        /// because limits and calculation bases use different period enums.
        /// </summary>
        public static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> DeductionToGlobalPeriodLimitMapping =
            new Dictionary<int, PayrollUtility.StandardTimePeriods>
            {
                {(int) DeductionLimitBasisPeriod.PayPeriod, PayrollUtility.StandardTimePeriods.PayPeriod},
                {(int) DeductionLimitBasisPeriod.Month, PayrollUtility.StandardTimePeriods.Month},
                {(int) DeductionLimitBasisPeriod.Year, PayrollUtility.StandardTimePeriods.Year},
                {(int) DeductionLimitBasisPeriod.Quarter, PayrollUtility.StandardTimePeriods.Quarter}
            };

        public Deduction(IPayRun payRun, IPayrollSettingsProjection payrollSettings,
            IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList,
            IDictionary<int, IPayrollCategoryProjection> payrollCategories,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            // Validation runs before any field is assigned, so a constructed instance never holds
            // a null dependency.
            ValidateArgumentsForDeduction(payRun, payrollSettings, employeePayrollDetailsList, payrollCategories, payrollHistories);
            _payRun = payRun;
            _payrollSettings = payrollSettings;
            _employeePayrollDetailsList = employeePayrollDetailsList;
            _payrollCategories = payrollCategories;
            _payrollHistories = payrollHistories;
        }

        private static void ValidateArgumentsForDeduction(IPayRun payRun, IPayrollSettingsProjection payrollSettings,
            IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList,
            IDictionary<int, IPayrollCategoryProjection> payrollCategories,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            if (payRun == null || payrollSettings == null || employeePayrollDetailsList == null ||
                payrollCategories == null || payrollHistories == null)
            {
                throw new ArgumentNullException();
            }

            // The two counts are summed because they are later used together as a multiplier. For
            // example, 1 standard pay and 0 in advance passes, while 0 and 0, or -1 and 1, are
            // rejected.
            if (payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod <= 0)
            {
                throw new ArgumentException("The total pays this pay cannot be 0");
            }
        }

        public decimal CalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId)
        {
            // The template is checked first because its EmployeeId is read on the next line. Each
            // lookup is then checked straight away so the helpers can dereference the fields
            // without null checks.
            ValidateArgumentsForCalculateAmount(employeePaymentTemplate);
            _employeePayrollDetails = PayrollUtility.GetEmployeePayrollDetailsByEmployeeId(_employeePayrollDetailsList, employeePaymentTemplate.EmployeeId);
            ValidateEmployeePayrollDetails();
            _deductionPayrollCategory = PayrollUtility.GetPayrollCategoryById(_payrollCategories, payrollCategoryId);
            ValidatePayrollCategory();
            _employeePaymentTemplate = employeePaymentTemplate;
            var rawAmount = GetRawAmount();
            // The limit sees the unrounded raw amount, and only the limited result is rounded. For
            // example, a raw 12.345 under a 10.00 cap becomes 10.00.
            return RoundingUtility.Round(GetLimitedAmount(rawAmount), 2);
        }

        private void ValidatePayrollCategory()
        {
            if (_deductionPayrollCategory == null)
            {
                throw new Exception("The deduction payroll category could not be found for the edited line");
            }
        }

        private void ValidateEmployeePayrollDetails()
        {
            if (_employeePayrollDetails == null)
            {
                throw new Exception("The EmployeePayrollDetailsId may not be set or the list doesn't contain the EmployeePayrollDetailsId");
            }
        }

        private void ValidateArgumentsForCalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate)
        {
            if (employeePaymentTemplate == null)
            {
                throw new Exception("employeePaymentTemplate cannot be null");
            }
        }

        private decimal GetRawAmount()
        {
            // FixedDollars and UserEntered are tested explicitly. Any other basis value falls
            // through to the percentage calculation.
            if (_deductionPayrollCategory.CalculationBasis == (int)DeductionCalculationBasisType.FixedDollars)
            {
                return GetFixedDollarsAmount();
            }
            return _deductionPayrollCategory.CalculationBasis == (int)DeductionCalculationBasisType.UserEntered
                ? GetUserEnteredAmount()
                : GetPercentageAmount();
        }

        private decimal GetPercentageAmount()
        {
            var salaryWage = PayrollCategory.GetTotalSalaryWage(_employeePaymentTemplate, _deductionPayrollCategory.AssociatedCalculationPayrollCategoryIds);
            var hourlyWage = PayrollCategory.GetTotalHourlyWage(_employeePaymentTemplate, _deductionPayrollCategory.AssociatedCalculationPayrollCategoryIds);
            // The two wage totals cover only the category's associated calculation categories, and
            // a null percentage counts as 0. For example, salary 1000 plus hourly 500 at 10 gives
            // 1500 × 10 / 100 = 150.
            return (salaryWage + hourlyWage) * (_deductionPayrollCategory.CalculationBasisPercentage ?? 0) / 100;
        }

        private decimal GetUserEnteredAmount()
        {
            // Only user-defined deduction lines in the employee's standard pay whose category
            // matches this deduction are summed. A null amount counts as 0, and no matching line
            // gives 0.
            var userEnteredDeductions = _employeePayrollDetails.StandardPay.OfType<IEmployeePayrollDetailsUserDefinedDeductionLine>()
                    .Where(l => l.DeductionPayrollCategoryId == _deductionPayrollCategory.Id);
            // For example, an entered 50 over 1 standard pay and 2 pays in advance gives 150.
            var totalPayThisPay = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;
            return userEnteredDeductions.Sum(l => l.Amount ?? 0) * totalPayThisPay;
        }

        private decimal GetFixedDollarsAmount()
        {
            var totalPayThisPay = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;
            // A null calculation-basis period is looked up as key 0. That resolves only if a
            // mapped enum member has value 0; otherwise the dictionary indexer throws
            // KeyNotFoundException. A null basis amount is passed as 0.
            return PayrollCategory.BaseGetFixedAmount(_deductionPayrollCategory.Id, _payRun, _deductionPayrollCategory.Type,
                _deductionPayrollCategory.CalculationBasisAmount ?? 0, DeductionToGlobalPeriodMapping[_deductionPayrollCategory.CalculationBasisPeriod ?? 0],
                _employeePayrollDetails, _employeePaymentTemplate, _payrollSettings.DefaultSalaryWagesPayrollCategoryId, _payrollHistories, totalPayThisPay);
        }

        private decimal GetLimitedAmount(decimal amount)
        {
            // Null limit amount and percentage are passed as 0. A null limit-basis period is
            // looked up as key 0, with the same KeyNotFoundException risk as the fixed-amount
            // lookup.
            return PayrollCategory.GetLimitedAmount(_deductionPayrollCategory, _payRun, _employeePaymentTemplate, _deductionPayrollCategory.LimitType,
                DeductionToGlobalPeriodLimitMapping[_deductionPayrollCategory.LimitBasisPeriod ?? 0], _deductionPayrollCategory.LimitAmount ?? 0,
                _deductionPayrollCategory.LimitPercentage ?? 0, amount, _deductionPayrollCategory.Type,  _employeePayrollDetails,
                _payrollSettings.DefaultSalaryWagesPayrollCategoryId, _payrollHistories);
        }
    }
}
