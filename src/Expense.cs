/*
 * Calculates the dollar amount of an expense payroll category for one employee in one pay run,
 * rounded to two decimal places. The constructor stores the run, settings and lookup dictionaries,
 * and each CalculateAmount call looks up the employee details and category into instance fields.
 * It then works through threshold, raw amount and limit in that order, handing each stage to
 * shared PayrollCategory helpers. The static mapping dictionaries translate the category's integer
 * codes for calculation basis, basis period and limit period into shared enums. When the threshold
 * check fails the result is 0, and no amount or limit is calculated.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.ARLive.PayrollEngine.Utility;


namespace VALNEVIK.ARLive.PayrollEngine
{
    public class Expense
    {
        /// <summary>
        /// Only this CalculationBasis code selects the fixed-dollar path; every other value,
        /// including a null basis read as 0, uses the percentage path.
        /// </summary>
        private const int FixedDollarCalculationBasis = 1;

        /// <summary>
        /// Set once in the constructor and read by every CalculateAmount call.
        /// </summary>
        private readonly IPayRun _payRun;
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;

        /// <summary>
        /// Per-call state that CalculateAmount overwrites before the threshold, amount and limit
        /// helpers read it.
        /// </summary>
        private IEmployeePaymentTemplate _employeePaymentTemplate;
        private IEmployeePayrollDetailProjection _employeePayrollDetails;
        private IPayrollCategoryProjection _payrollCategory;

        /// <summary>
        /// Translates CalculationBasis for the threshold adjustment. A basis outside 0 and 1 makes
        /// CalculateThreshold throw KeyNotFoundException before any amount is worked out.
        /// </summary>
        private static readonly Dictionary<int, PayrollUtility.StandardCalculationBasis> ExpenseToGlobalBasisMapping = new Dictionary<int, PayrollUtility.StandardCalculationBasis>
        {
            {0, PayrollUtility.StandardCalculationBasis.Percent},
            {1, PayrollUtility.StandardCalculationBasis.FixedDollar}
        };

        /// <summary>
        /// Used only for the fixed-dollar amount and has no entry for 3, so a
        /// CalculationBasisPeriod of 3 or above throws KeyNotFoundException in
        /// GetFixedDollarsAmount.
        /// </summary>
        private static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> ExpenseToGlobalPeriodMapping = new Dictionary<int, PayrollUtility.StandardTimePeriods>
        {
            {0, PayrollUtility.StandardTimePeriods.PayPeriod},
            {1, PayrollUtility.StandardTimePeriods.Month},
            {2, PayrollUtility.StandardTimePeriods.Year}
        };

        /// <summary>
        /// Public mapping for the limit period; unlike the basis period it accepts 3 for Quarter,
        /// and entry order does not affect lookups. A null LimitBasisPeriod reads as 0, the pay
        /// period.
        /// </summary>
        public static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> ExpenseToGlobalPeriodLimitMapping = new Dictionary<int, PayrollUtility.StandardTimePeriods>
        {
            {0, PayrollUtility.StandardTimePeriods.PayPeriod},
            {2, PayrollUtility.StandardTimePeriods.Year},
            {1, PayrollUtility.StandardTimePeriods.Month},
            {3, PayrollUtility.StandardTimePeriods.Quarter}
        };

        #region Constructor and Validation
        /// <summary>
        /// Rejects null dependencies and runs without pays before storing, so later calls need not
        /// recheck them.
        /// </summary>
        public Expense(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            ValidateArgumentsForExpense(payRun, payrollSettings, employeePayrollDetailsList, payrollCategories, payrollHistories);

            _payRun = payRun;
            _payrollSettings = payrollSettings;
            _employeePayrollDetailsList = employeePayrollDetailsList;
            _payrollCategories = payrollCategories;
            _payrollHistories = payrollHistories;
        }

        private static void ValidateArgumentsForExpense(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            if (payRun == null || payrollSettings == null || employeePayrollDetailsList == null || payrollCategories == null || payrollHistories == null)
            {
                throw new ArgumentNullException();
            }

            // The sum is passed as the pay count to the fixed-dollar calculation, so 1 standard
            // pay with 0 leave-in-advance pays is accepted but 0 plus 0 throws.
            if (payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod <= 0)
            {
                throw new ArgumentException("The total pays this pay cannot be 0");
            }
        } 
        #endregion

        #region API
        /// <summary>
        /// Each lookup is validated before the next. The template must be stored before
        /// CalculateThreshold runs, because ThresholdExceeded and the amount helpers read it from
        /// the field. Rounding happens once, after the limit, so the limit works on the unrounded
        /// amount.
        /// </summary>
        public decimal CalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId)
        {

            ValidateArgumentsForCalculateAmount(employeePaymentTemplate);
            _employeePayrollDetails = _employeePayrollDetailsList.GetEmployeePayrollDetailsByEmployeeId(employeePaymentTemplate.EmployeeId);            
            ValidateEmployeePayrollDetails();
            _payrollCategory = _payrollCategories.GetPayrollCategoryById(payrollCategoryId);
            ValidatePayrollCategory();            
            _employeePaymentTemplate = employeePaymentTemplate;

            var threshold = CalculateThreshold();
            
            // We need to check thresholds before calculating the amount, transactions count towards the threshold
            if (!ThresholdExceeded(threshold))
            {
                return 0;
            }

            // The adjusted threshold is passed on because the percentage path hands it to
            // PaymentTotal again; the fixed-dollar path does not use it.
            var rawAmount = GetRawAmount(threshold);

            var limitedAmount = GetLimitedAmount(rawAmount);

            return RoundingUtility.Round(limitedAmount, 2);
        }

        /// <summary>
        /// A false result here makes CalculateAmount return 0 without computing an amount.
        /// </summary>
        private bool ThresholdExceeded(decimal threshold)
        {
            return PayrollCategory.ThresholdExceeded(threshold,
                                                            _payrollCategory, 
                                                            _employeePaymentTemplate,
                                                            _employeePayrollDetails,
                                                            _payrollHistories, 
                                                            _payRun.PaymentDate);
        }

        /// <summary>
        /// Adjusts the threshold using the mapped basis and the employee's PayFrequency; a null
        /// Threshold is passed as 0.
        /// </summary>
        private decimal CalculateThreshold()
        {
            return PayrollCategory.GetAdjustedThreshold(ExpenseToGlobalBasisMapping[_payrollCategory.CalculationBasis.GetValueOrDefault()],
                                                                                        _payrollCategory.Threshold.GetValueOrDefault(),
                                                                                        _employeePayrollDetails.PayFrequency);
        }

        private void ValidatePayrollCategory()
        {
            if (_payrollCategory == null )
            {
                throw new Exception("The expense payroll category could not be found for the edited line");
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

        private decimal GetRawAmount(decimal threshold)
        {
            // For example, CalculationBasis 1 returns the fixed-dollar figure and CalculationBasis
            // 0 returns the percentage figure.
            if (_payrollCategory.CalculationBasis.GetValueOrDefault() == FixedDollarCalculationBasis)
            {
                return GetFixedDollarsAmount();
            }

            return GetPercentageAmount(threshold);
        }

        /// <summary>
        /// A null CalculationBasisPercentage is passed as 0, and the threshold from
        /// CalculateThreshold goes in alongside it.
        /// </summary>
        private decimal GetPercentageAmount(decimal threshold)
        {
            //call the bucketed PaymentTotal method to determine what base is in the payment. Include all financial lines in the payment.
            var percentageAmount = PayrollCategory.PaymentTotal(_payRun, _payrollCategory, 0, _payrollCategory.CalculationBasisPercentage.GetValueOrDefault(), threshold, _employeePaymentTemplate, _employeePayrollDetails, _payrollHistories, 0);

            return percentageAmount;
        }

        private decimal GetFixedDollarsAmount()
        {
            // Counts standard pays plus leave-in-advance pays; the constructor guarantees this is
            // at least 1.
            var totalPays = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;

            // CalculationBasisAmount (0 when null) and the mapped basis period go to the shared
            // BaseGetFixedAmount together with the employee, template, default salary category and
            // histories.
            var rawAmount = PayrollCategory.BaseGetFixedAmount( _payrollCategory.Id,
                                                                        _payRun, 
                                                                        _payrollCategory.Type,
                                                                        _payrollCategory.CalculationBasisAmount.GetValueOrDefault(), 
                                                                        ExpenseToGlobalPeriodMapping[_payrollCategory.CalculationBasisPeriod.GetValueOrDefault()], 
                                                                        _employeePayrollDetails, 
                                                                        _employeePaymentTemplate,
                                                                        _payrollSettings.DefaultSalaryWagesPayrollCategoryId, 
                                                                        _payrollHistories,
                                                                        totalPays);

            return rawAmount;
        }

        /// <summary>
        /// The category's LimitType, mapped LimitBasisPeriod, LimitAmount and LimitPercentage (each
        /// 0 when null) are handed with the raw amount to the shared limiter. Its result is the
        /// figure that CalculateAmount rounds.
        /// </summary>
        private decimal GetLimitedAmount(decimal amount)
        {
            var limitedAmount = PayrollCategory.GetLimitedAmount(_payrollCategory,
                                                                    _payRun,
                                                                    _employeePaymentTemplate,
                                                                    _payrollCategory.LimitType,
                                                                    ExpenseToGlobalPeriodLimitMapping[_payrollCategory.LimitBasisPeriod.GetValueOrDefault()],
                                                                    _payrollCategory.LimitAmount.GetValueOrDefault(), 
                                                                    _payrollCategory.LimitPercentage.GetValueOrDefault(), 
                                                                    amount, 
                                                                    _payrollCategory.Type,
                                                                    _employeePayrollDetails,
                                                                    _payrollSettings.DefaultSalaryWagesPayrollCategoryId, 
                                                                    _payrollHistories);

            return limitedAmount;
        }
    }
}
