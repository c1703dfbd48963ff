/*
 * Works out the entitlement hours a payroll category gives one employee in one pay run, rounded to
 * three decimal places. The constructor takes the run, settings and lookup dictionaries once. Each
 * CalculateHours call then looks up the employee's payroll details and the category and stores
 * them, with the payment template, in instance fields. GetRawAmount then picks one of three
 * calculations from the category's CalculationBasis. Fixed and user-entered hours are scaled by
 * the number of pays in the run, which is the standard pays plus any leave-in-advance pays, while
 * percentage hours come from hours already on the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.ARLive.PayrollEngine.Utility;

namespace VALNEVIK.ARLive.PayrollEngine
{
    public class Entitlement
    {
        /// <summary>
        /// CalculationBasis codes matched in GetRawAmount; any code other than these two falls
        /// through to the percentage calculation.
        /// </summary>
        private const int FixedHoursCalculationBasis = 2;
        private const int UserEnteredCalculationBasis = 0;

        /// <summary>
        /// Set once in the constructor and shared by every CalculateHours call.
        /// </summary>
        private readonly IPayRun _payRun;
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;

        /// <summary>
        /// Per-call state: CalculateHours overwrites these three fields on each call before
        /// GetRawAmount and its helpers read them.
        /// </summary>
        private IEmployeePaymentTemplate _employeePaymentTemplate;
        private IEmployeePayrollDetailProjection _employeePayrollDetails;
        private IPayrollCategoryProjection _entitlementPayrollCategory;

        /// <summary>
        /// Maps the category's CalculationBasisPeriod code to the shared period enum for
        /// GetFixedHours. A null period reads as 0 and so as PayPeriod, while a code outside 0 to 3
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> EntitlementToGlobalPeriodMapping = new Dictionary<int, PayrollUtility.StandardTimePeriods>
        {
            {0, PayrollUtility.StandardTimePeriods.PayPeriod},
            {1, PayrollUtility.StandardTimePeriods.Month},
            {2, PayrollUtility.StandardTimePeriods.Year},
            {3, PayrollUtility.StandardTimePeriods.Quarter}            
        };

        #region Constructor and Validation
        /// <summary>
        /// Validates before storing anything, so an instance never holds a null dependency or a run
        /// with no pays.
        /// </summary>
        public Entitlement(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            ValidateArgumentsForEntitlement(payRun, payrollSettings, employeePayrollDetailsList, payrollCategories, payrollHistories);

            _payRun = payRun;
            _payrollSettings = payrollSettings;
            _employeePayrollDetailsList = employeePayrollDetailsList;
            _payrollCategories = payrollCategories;
            _payrollHistories = payrollHistories;
        }

        private static void ValidateArgumentsForEntitlement(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            if (payRun == null || payrollSettings == null || employeePayrollDetailsList == null || payrollCategories == null || payrollHistories == null)
            {
                throw new ArgumentNullException();
            }

            // The two counts are later added into totalPays and used to scale fixed and
            // user-entered hours, so a run needs at least one pay: 1 standard pay plus 0
            // leave-in-advance pays passes, while 0 plus 0 throws.
            if (payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod <= 0)
            {
                throw new ArgumentException("The total pays this pay cannot be 0");
            }
        } 
        #endregion


        #region API

        /// <summary>
        /// Steps run in a set order: each lookup is validated before the next, and the template
        /// field must be stored before GetRawAmount, which reads all three per-call fields. A
        /// missing employee or category raises a plain Exception rather than returning 0.
        /// </summary>
        public decimal CalculateHours(IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId)
        {
            ValidateArgumentsForCalculateAmount(employeePaymentTemplate);
            _employeePayrollDetails = _employeePayrollDetailsList.GetEmployeePayrollDetailsByEmployeeId(employeePaymentTemplate.EmployeeId);
            ValidateEmployeePayrollDetails();
            _entitlementPayrollCategory = _payrollCategories.GetPayrollCategoryById(payrollCategoryId);
            ValidatePayrollCategory();
            _employeePaymentTemplate = employeePaymentTemplate;
            var rawAmount = GetRawAmount();

            return RoundingUtility.Round(rawAmount, 3);
        }

        private void ValidatePayrollCategory()
        {
            if (_entitlementPayrollCategory == null)
            {
                throw new Exception("The entitlement payroll category could not be found for the edited line");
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
        #endregion

        private decimal GetRawAmount()
        {
            var rawAmount = default(Decimal);
            // For example, a category with CalculationBasis 2 takes GetFixedHours, 0 takes
            // GetUserEnteredHours, and 1 or any other value takes GetPercentageHours.
            switch (_entitlementPayrollCategory.CalculationBasis)
            {
                case FixedHoursCalculationBasis:
                    rawAmount = GetFixedHours();
                    break;
                case UserEnteredCalculationBasis:
                    //this is user entered amount, not calculated
                    rawAmount = GetUserEnteredHours();
                    break;
                default:
                    rawAmount = GetPercentageHours();
                    break;
            }
            return rawAmount;
        }

        private decimal GetPercentageHours()
        {
            // Sums the template's hours on the categories this entitlement is associated with. The
            // percentage is stored as a whole number, so 76 hours at 7.69 gives 76 × 7.69 / 100 =
            // 5.8444 before rounding, and a null percentage gives 0.
            var totalHours = PayrollCategory.GetTotalHours(_employeePaymentTemplate, _entitlementPayrollCategory.AssociatedCalculationPayrollCategoryIds);

            var rawAmount = totalHours * _entitlementPayrollCategory.CalculationBasisPercentage.GetValueOrDefault() / 100;

            return rawAmount;
        }

        private decimal GetUserEnteredHours()
        {
            // Only user-defined entitlement lines in the employee's standard pay whose
            // EntitlementPayrollCategoryId matches this category are counted; with none the sum is
            // 0.
            var userEnteredPaymentLine = from l in _employeePayrollDetails.StandardPay.OfType<IEmployeePayrollDetailsUserDefinedEntitlementLine>()
                                         where l.EntitlementPayrollCategoryId == _entitlementPayrollCategory.Id
                                         select l;
            
            var totalPays = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;

            // Null hours count as 0, and the per-pay total is scaled by the pays in the run: lines
            // of 2.5 and 1.5 hours with 1 standard and 1 leave-in-advance pay give 4 × 2 = 8.
            return userEnteredPaymentLine.Sum(l => l.Hours.GetValueOrDefault()) * totalPays;
        }

        private decimal GetFixedHours()
        {
            var totalPays = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;

            // The category's CalculationBasisHours (0 when null) and mapped period are handed to
            // the shared BaseGetFixedAmount, together with the employee, template, default salary
            // category, histories and pay count. That method produces the figure returned here.
            var rawAmount = PayrollCategory.BaseGetFixedAmount(_entitlementPayrollCategory.Id,
                                                                    _payRun,
                                                                    _entitlementPayrollCategory.Type,
                                                                    _entitlementPayrollCategory.CalculationBasisHours.GetValueOrDefault(),
                                                                    EntitlementToGlobalPeriodMapping[_entitlementPayrollCategory.CalculationBasisPeriod.GetValueOrDefault()],
                                                                    _employeePayrollDetails,
                                                                    _employeePaymentTemplate,
                                                                    _payrollSettings.DefaultSalaryWagesPayrollCategoryId,
                                                                    _payrollHistories,
                                                                    totalPays);

            return rawAmount;
        }

    }
}
