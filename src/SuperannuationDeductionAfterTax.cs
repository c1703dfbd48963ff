/*
 * Works out the after-tax superannuation deduction for one employee and payroll category in a pay
 * run. The constructor checks the run-level inputs once. CalculateAmount then finds the employee's
 * details and the category and stores them with the template in fields. It runs the threshold, raw
 * amount and limit steps in that order, returning 0 when the threshold is not exceeded and
 * otherwise the limited amount rounded to 2 places. The three dictionaries turn the category's
 * integer basis and period codes into PayrollUtility's standard enums for the shared
 * PayrollCategory helpers. Each call overwrites the per-call fields, so one instance should not
 * serve concurrent calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.ARLive.PayrollEngine.Utility;

namespace VALNEVIK.ARLive.PayrollEngine
{
    public class SuperannuationDeductionAfterTax
    {
        /// <summary>
        /// Looked up with the category's CalculationBasis, where null is read as 0. A code with no
        /// entry makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, PayrollUtility.StandardCalculationBasis> SuperToGlobalBasisMapping =
            new Dictionary<int, PayrollUtility.StandardCalculationBasis>
            {
                {(int)EmployeeDeductionBasis.UserEntered, PayrollUtility.StandardCalculationBasis.UserEntered},
                {(int)EmployeeDeductionBasis.PercentageOfGrossPay, PayrollUtility.StandardCalculationBasis.Percent},
                {(int)EmployeeDeductionBasis.FixedDollar, PayrollUtility.StandardCalculationBasis.FixedDollar},
            };

        /// <summary>
        /// Used only on the fixed-dollar path, keyed by the category's CalculationBasisPeriod.
        /// </summary>
        private static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> SuperToGlobalPeriodMapping =
            new Dictionary<int, PayrollUtility.StandardTimePeriods>
            {
                {(int) EmployeeCalculationPeriod.Quarter, PayrollUtility.StandardTimePeriods.Quarter},
                {(int) EmployeeCalculationPeriod.PerPayPeriod, PayrollUtility.StandardTimePeriods.PayPeriod},
                {(int) EmployeeCalculationPeriod.Month, PayrollUtility.StandardTimePeriods.Month},
                {(int) EmployeeCalculationPeriod.Year, PayrollUtility.StandardTimePeriods.Year},
                {(int) EmployeeCalculationPeriod.Hour, PayrollUtility.StandardTimePeriods.Hour},
            };

        /// <summary>
        /// Public, unlike the other two maps. It is keyed by the category's LimitBasisPeriod in the
        /// limit step.
        /// </summary>
        public static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> SuperToGlobalPeriodLimitMapping =
            new Dictionary<int, PayrollUtility.StandardTimePeriods>
            {
                {(int) EmployeeLimitBasisPeriod.Quarter, PayrollUtility.StandardTimePeriods.Quarter},
                {(int) EmployeeLimitBasisPeriod.PerPayPeriod, PayrollUtility.StandardTimePeriods.PayPeriod},
                {(int) EmployeeLimitBasisPeriod.Month, PayrollUtility.StandardTimePeriods.Month},
                {(int) EmployeeLimitBasisPeriod.Year, PayrollUtility.StandardTimePeriods.Year},
                {(int) EmployeeLimitBasisPeriod.Hour, PayrollUtility.StandardTimePeriods.Hour},
            };

        private readonly IPayRun _payRun;
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;
        /// <summary>
        /// These three are reassigned on every CalculateAmount call and read by the private
        /// helpers, which assume they are already set.
        /// </summary>
        private IEmployeePaymentTemplate _employeePaymentTemplate;
        private IEmployeePayrollDetailProjection _employeePayrollDetails;
        private IPayrollCategoryProjection _payrollCategory;


        public SuperannuationDeductionAfterTax(IPayRun payRun, IPayrollSettingsProjection payrollSettings,
            IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList,
            IDictionary<int, IPayrollCategoryProjection> payrollCategories,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            ValidateArgumentsForDeduction(payRun, payrollSettings, employeePayrollDetailsList, payrollCategories,
                payrollHistories);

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

            // This sum is the number of pays the run covers, and it multiplies the user-entered
            // and fixed-dollar amounts. For example, a standard period of 1 plus 2
            // leave-in-advance pays gives 3. A zero or negative total is rejected here.
            if (payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod <= 0)
            {
                throw new ArgumentException("The total pays this pay cannot be 0");
            }
        }

        /// <summary>
        ///     Calculates the amount by checking the superannuation deduction after tax line within the given
        ///     employeePaymentTemplate that matches the payrollCategoryId, if one is found then it gets sent to
        ///     the GetRawAmount method depending on the calculation basis of the payroll category and then rounds
        ///     and to 2 decimal and eventually returns the new amount.
        /// </summary>
        /// <param name="employeePaymentTemplate">Has the employees total pays for this pay</param>
        /// <param name="payrollCategoryId">Must match the payroll category of the given employeePaymentTemplate</param>
        /// <returns>The new amount for the edited line</returns>
        public decimal CalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId)
        {
            ValidateArgumentsForCalculateAmount(employeePaymentTemplate);

            // Each lookup is written to its field and checked straight after, so a failed check
            // throws before any amount work starts.
            _employeePayrollDetails =
                PayrollUtility.GetEmployeePayrollDetailsByEmployeeId(_employeePayrollDetailsList, employeePaymentTemplate.EmployeeId);

            ValidateEmployeePayrollDetails();

            _payrollCategory = PayrollUtility.GetPayrollCategoryById(_payrollCategories, payrollCategoryId);

            ValidatePayrollCategory();

            // Stored only after both lookups pass. ThresholdExceeded and the amount helpers read
            // it from the field.
            _employeePaymentTemplate = employeePaymentTemplate;

            var threshold = CalculateThreshold();

            // Returns before the basis and limit steps, so a category that is not past its
            // threshold yields 0 whatever its limit settings are.
            if (!ThresholdExceeded(threshold))
            {
                return 0;
            }

            var amount = GetRawAmount(threshold);

            return GetLimitedAmount(amount).Round(2); //when working out the amount follow the rules of the taxes
        }

        /// <summary>
        /// Passes the run's payment date along with the stored category, template, employee details
        /// and histories.
        /// </summary>
        private bool ThresholdExceeded(decimal threshold)
        {
            return PayrollCategory.ThresholdExceeded(threshold, _payrollCategory, _employeePaymentTemplate,
                _employeePayrollDetails, _payrollHistories, _payRun.PaymentDate);
        }

        private decimal CalculateThreshold()
        {
            // The threshold is adjusted by the employee's pay frequency. A null Threshold is
            // passed as 0.
            return PayrollCategory.GetAdjustedThreshold(SuperToGlobalBasisMapping[_payrollCategory.CalculationBasis.GetValueOrDefault()], _payrollCategory.Threshold.GetValueOrDefault(), _employeePayrollDetails.PayFrequency);
        }

        private void ValidatePayrollCategory()
        {
            if (_payrollCategory == null)
            {
                throw new Exception(
                    "The superannuation deduction after tax payroll category could not be found for the edited line");
            }
        }

        private void ValidateEmployeePayrollDetails()
        {
            if (_employeePayrollDetails == null)
            {
                throw new Exception(
                    "The EmployeePayrollDetailsId may not be set or the list doesn't contain the EmployeePayrollDetailsId");
            }
        }

        private void ValidateArgumentsForCalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate)
        {
            if (employeePaymentTemplate == null)
            {
                // Thrown as a plain Exception, unlike the constructor's ArgumentNullException.
                throw new Exception("employeePaymentTemplate cannot be null");
            }
        }

        private decimal GetRawAmount(decimal threshold)
        {
            // Only FixedDollar and UserEntered are tested. PercentageOfGrossPay, a null basis and
            // any other code all fall through to the percentage calculation.
            if (_payrollCategory.CalculationBasis == (int) EmployeeDeductionBasis.FixedDollar)
            {
                return GetFixedDollarsAmount();
            }

            if (_payrollCategory.CalculationBasis == (int) EmployeeDeductionBasis.UserEntered)
            {
                return GetUserEnteredAmount();
            }

            return GetPercentageAmount(threshold);
        }

        private decimal GetPercentageAmount(decimal threshold)
        {
            // Hands on the threshold together with the category's exclusion and percentage, both 0
            // when null, and the employee's count of previous pays this month.
            return PayrollCategory.PaymentTotal(_payRun, _payrollCategory, _payrollCategory.Exclusion.GetValueOrDefault(), _payrollCategory.CalculationBasisPercentage.GetValueOrDefault(),
            threshold, _employeePaymentTemplate, _employeePayrollDetails, _payrollHistories, _employeePayrollDetails.PreviousPaysThisMonth);
        }

        private decimal GetUserEnteredAmount()
        {
            // Counts only the employee's standard-pay after-tax lines that name this category.
            // With none, the sum is 0.
            var userDefinedLines = _employeePayrollDetails.StandardPay.OfType<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine>().Where(l => l.SuperannuationDeductionAfterTaxPayrollCategoryId == _payrollCategory.Id);
            var leftOverDaysLeaveInAdvance = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;
            // Worked example: lines of 20 and 30 over 3 pays give 50 * 3 = 150. Null line amounts
            // add 0.
            return userDefinedLines.Sum(l => l.Amount.GetValueOrDefault()) * leftOverDaysLeaveInAdvance;
        }

        private decimal GetFixedDollarsAmount()
        {
            var leftOverDaysLeaveInAdvance = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;
            // The pay count and the default salary wages category id are passed through. The
            // amount comes from the category, and its period is mapped through
            // SuperToGlobalPeriodMapping.
            return PayrollCategory.BaseGetFixedAmount(_payrollCategory.Id, _payRun, _payrollCategory.Type, _payrollCategory.CalculationBasisAmount.GetValueOrDefault(),
                                                      SuperToGlobalPeriodMapping[_payrollCategory.CalculationBasisPeriod.GetValueOrDefault()], _employeePayrollDetails, _employeePaymentTemplate, _payrollSettings.DefaultSalaryWagesPayrollCategoryId, _payrollHistories, leftOverDaysLeaveInAdvance);
        }

        private decimal GetLimitedAmount(decimal amount)
        {
            // Takes the raw amount and applies the category's limit type, amount and percentage
            // over the mapped limit period. Null limit values are passed as 0.
            return PayrollCategory.GetLimitedAmount(_payrollCategory, _payRun, _employeePaymentTemplate, _payrollCategory.LimitType, SuperToGlobalPeriodLimitMapping[_payrollCategory.LimitBasisPeriod.GetValueOrDefault()],
                _payrollCategory.LimitAmount.GetValueOrDefault(), _payrollCategory.LimitPercentage.GetValueOrDefault(), amount, _payrollCategory.Type, _employeePayrollDetails, _payrollSettings.DefaultSalaryWagesPayrollCategoryId, _payrollHistories);
        }
    }
}
