/*
 * Works out one employee's superannuation expense for one payroll category in a pay run. The
 * constructor checks and keeps the run-wide inputs: pay run, settings, employee details,
 * categories and payment histories. Each CalculateAmount call looks up the employee and the
 * category and stores them, with the payment template, in instance fields that the private helpers
 * then read. The amount passes through a threshold test, an under-18 zero rule, a raw amount
 * chosen by calculation basis, the category limit, an optional annual cap and two-place rounding.
 * Most of the arithmetic is delegated to PayrollCategory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.Utilities;
using PayrollUtility = VALNEVIK.ARLive.PayrollEngine.Utility.PayrollUtility;

namespace VALNEVIK.ARLive.PayrollEngine
{
	public class SuperannuationExpense
	{
		private readonly IPayRun _payRun;
		private readonly IPayrollSettingsProjection _payrollSettings;
		/// <summary>
		/// Keyed by employee id, as CalculateAmount looks entries up by the template's EmployeeId.
		/// </summary>
		private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
		private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
		private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;
		/// <summary>
		/// Overwritten on every CalculateAmount call; together with _employeePayrollDetails and
		/// _payrollCategory it holds the current employee and category that the helpers read.
		/// </summary>
		private IEmployeePaymentTemplate _employeePaymentTemplate;
		private IEmployeePayrollDetailProjection _employeePayrollDetails;
		private IPayrollCategoryProjection _payrollCategory;
		/// <summary>
		/// When true, ApplyAnnualSuperCap runs after the limit step; the constructor defaults it to
		/// false.
		/// </summary>
		private readonly bool _isSuperContributionsCapEnabled;

		/// <summary>
		///     A mapping between the new Global Basis enum and the legacy basis Ato will override
		/// </summary>
		private static readonly Dictionary<int, PayrollUtility.StandardCalculationBasis> SuperToGlobalBasisMapping = new Dictionary<int, PayrollUtility.StandardCalculationBasis>
		{
			{ 0, PayrollUtility.StandardCalculationBasis.UserEntered },
			{ 1, PayrollUtility.StandardCalculationBasis.Percent },
			{ 2, PayrollUtility.StandardCalculationBasis.FixedDollar },
			{ 3, PayrollUtility.StandardCalculationBasis.AtoDefault }
		};

		/// <summary>
		///     A mapping between the old payRun enum and the new Global enum
		/// </summary>
		private static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> SuperToGlobalPeriodMapping = new Dictionary<int, PayrollUtility.StandardTimePeriods>
		{
			{ 4, PayrollUtility.StandardTimePeriods.Quarter },
			{ 0, PayrollUtility.StandardTimePeriods.PayPeriod },
			{ 1, PayrollUtility.StandardTimePeriods.Month },
			{ 2, PayrollUtility.StandardTimePeriods.Year },
			{ 3, PayrollUtility.StandardTimePeriods.Hour }
		};

		/// <summary>
		///     A mapping between the old payRun enum and the new Global enum
		/// </summary>
		public static readonly Dictionary<int, PayrollUtility.StandardTimePeriods> SuperToGlobalPeriodLimitMapping = new Dictionary<int, PayrollUtility.StandardTimePeriods>
		{
			{ 4, PayrollUtility.StandardTimePeriods.Quarter },
			{ 0, PayrollUtility.StandardTimePeriods.PayPeriod },
			{ 1, PayrollUtility.StandardTimePeriods.Month },
			{ 2, PayrollUtility.StandardTimePeriods.Year },
			{ 3, PayrollUtility.StandardTimePeriods.Hour }
		};

		/// <summary>
		///     Should someone pick a new financial year that does not fit this format, then the logic would need to be reviewed.
		/// </summary>
		private readonly DateTime _2023FYStartDate = new DateTime(2022, 7, 1);

		/// <summary>
		/// Validation runs before any field is assigned, so a failed check leaves no partly built
		/// object.
		/// </summary>
		public SuperannuationExpense(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList,
			IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, bool isSuperContributionsCapEnabled = false)
		{
			ValidateArgumentsForSuperannuation(payRun, payrollSettings, employeePayrollDetailsList, payrollCategories, payrollHistories);
			_payRun = payRun;
			_payrollSettings = payrollSettings;
			_employeePayrollDetailsList = employeePayrollDetailsList;
			_payrollCategories = payrollCategories;
			_payrollHistories = payrollHistories;
			_isSuperContributionsCapEnabled = isSuperContributionsCapEnabled;
		}

		private static void ValidateArgumentsForSuperannuation(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList,
			IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
		{
			// ArgumentNullException is thrown without a parameter name, so the exception does not
			// say which argument was null.
			if (payRun == null || payrollSettings == null || employeePayrollDetailsList == null || payrollCategories == null || payrollHistories == null)
				throw new ArgumentNullException();
			// GetUserEnteredAmount and GetFixedDollarsAmount both scale by this sum, so a run with
			// 0 standard and 0 advance pays is rejected up front, as is a negative total.
			if (payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod <= 0)
				throw new ArgumentException("The total pays this pay cannot be 0");
		}

		public decimal CalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId)
		{
			ValidateArgumentsForCalculateAmount(employeePaymentTemplate);
			// A missing key yields null rather than an exception, which the next line turns into
			// an exception with its own message.
			_employeePayrollDetails = PayrollUtility.GetEmployeePayrollDetailsByEmployeeId(_employeePayrollDetailsList, employeePaymentTemplate.EmployeeId);
			ValidateEmployeePayrollDetails();
			_payrollCategory = PayrollUtility.GetPayrollCategoryById(_payrollCategories, payrollCategoryId);
			ValidatePayrollCategory();
			_employeePaymentTemplate = employeePaymentTemplate;

			// For ATO-default contribution categories paid on or after _2023FYStartDate, the
			// threshold is skipped, and 0 is passed on as the threshold to the percentage
			// calculation.
			var threshold = NeedIgnoreThreshold() ? 0 : CalculateThreshold();

			// Zero is returned when a threshold applies and is not exceeded, or when the under-18
			// weekly-hours rule holds; because of short-circuit ||, the second check runs only
			// when the first part is false.
			if ((!NeedIgnoreThreshold() && !ThresholdExceeded(threshold)) || NeedSetSuperannuationGuaranteeForEmployeeUnderEighteensToZero())
				return 0;

			var rawAmount = GetRawAmount(threshold);
			// The limit is applied before the annual cap, so the cap compares against the
			// already-limited figure.
			var amount = GetLimitedAmount(rawAmount);

			// Apply the annual superannuation cap if enabled and the pay run is within the cap effective period
			if (_isSuperContributionsCapEnabled) {
				amount = ApplyAnnualSuperCap(amount);
			}
			// Rounds half away from zero, so 12.345 becomes 12.35.
			return RoundingUtility.Round(amount, 2);
		}

		/// <summary>
		/// Applies the ATO annual superannuation cap to the calculated contribution.
		/// Only applies to Superannuation Guarantee (Contribution Basis = ATO Default) categories
		/// when the payment date is within the effective cap period.
		/// </summary>
		/// <param name="amount">The calculated contribution amount</param>
		/// <returns>The capped contribution amount</returns>
		private decimal ApplyAnnualSuperCap(decimal amount)
		{
			// Check if annual cap is effective for this pay run date
			if (!VALNEVIK.Huxley.Utilities.PayrollUtility.IsAnnualSuperCapEffective(_payRun.PaymentDate))
				return amount;

			// Only apply to SG payroll categories (ContributionBasis = ATO Default)
			if (_payrollCategory?.ContributionBasis != (int)PayrollUtility.StandardCalculationBasis.AtoDefault)
				return amount;

			if (amount <= 0)
				return amount;

			var annualCap = VALNEVIK.Huxley.Utilities.PayrollUtility.GetAtoAnnualSuperCapFromDate(_payRun.PaymentDate);
			if (annualCap <= 0)
				return amount;

			// Get accumulated YTD earnings of the associated categories from payment history
			var associatedCategoryIds = _payrollCategory.AssociatedCalculationPayrollCategoryIds;
			if (associatedCategoryIds == null || associatedCategoryIds.Length == 0)
				return amount;

			// Sums this employee's existing payments in the year range up to the payment date for
			// every associated category; that total, not the contribution itself, is measured
			// against annualCap.
			var accumulatedContributions = associatedCategoryIds
				.Sum(id => PayrollCategory.GetExistingPayment(
					_payrollHistories,
					_employeePayrollDetails.Id,
					id,
					RangeType.Year,
					_payRun.PaymentDate));

			// Calculate remaining cap space
			var remainingCap = Math.Max(0, annualCap - accumulatedContributions);

			// If cap exhausted, contribute nothing
			if (remainingCap == 0)
				return 0;

			// Get ATO default SG rate to convert the remaining cap to a contribution amount
			var sgRate = VALNEVIK.Huxley.Utilities.PayrollUtility.GetAtoDefaultSuperannuationRateFromDate(_payRun.PaymentDate);
			// A non-positive rate cannot convert the remaining cap into a contribution, so the
			// amount passes through uncapped.
			if (sgRate <= 0)
				return amount;

			// Example: annualCap 100,000 and associated payments of 99,000 leave remainingCap
			// 1,000; with sgRate 12, cappedAmount is 120, so a calculated 300 becomes 120 while a
			// calculated 80 stays 80.
			var cappedAmount = remainingCap * sgRate / 100m;

			// Return the lesser of the calculated amount and the cap-derived amount
			return Math.Min(amount, cappedAmount);
		}

		private bool ThresholdExceeded(decimal threshold)
		{
			return PayrollCategory.ThresholdExceeded(threshold, _payrollCategory, _employeePaymentTemplate, _employeePayrollDetails, _payrollHistories, _payRun.PaymentDate);
		}

		private decimal CalculateThreshold()
		{
			// A null CalculationBasis reads as 0 (UserEntered), and a stored value outside 0–3
			// makes the dictionary indexer throw KeyNotFoundException. The stored ints follow
			// StandardCalculationBasis order.
			var calculationBasis = SuperToGlobalBasisMapping[_payrollCategory.CalculationBasis.GetValueOrDefault()];
			var threshold = _payrollCategory.Threshold.GetValueOrDefault();
			return PayrollCategory.GetAdjustedThreshold(calculationBasis, threshold, _employeePayrollDetails.PayFrequency);
		}

		private bool NeedIgnoreThreshold()
		{
			// Only ATO-default contribution categories paid on or after _2023FYStartDate skip the
			// threshold; for earlier payment dates the threshold is always applied.
			if (_payRun.PaymentDate >= _2023FYStartDate)
			{
				return _payrollCategory?.ContributionBasis == (int)PayrollUtility.StandardCalculationBasis.AtoDefault;
			}
			return false;
		}

		private void ValidatePayrollCategory()
		{
			if (_payrollCategory == null)
				throw new Exception("The superannuation expense payroll category could not be found for the edited line");
		}

		private void ValidateEmployeePayrollDetails()
		{
			if (_employeePayrollDetails == null)
				throw new Exception("The EmployeePayrollDetailsId may not be set or the list doesn't contain the EmployeePayrollDetailsId");
		}

		private void ValidateArgumentsForCalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate)
		{
			if (employeePaymentTemplate == null)
				throw new Exception("employeePaymentTemplate cannot be null");
		}

		private decimal GetRawAmount(decimal threshold)
		{
			// Switches on the nullable CalculationBasis: Percent (1) and a null value both reach
			// the default percentage branch, whereas CalculateThreshold maps null to UserEntered.
			switch (_payrollCategory.CalculationBasis)
			{
				case (int)PayrollUtility.StandardCalculationBasis.FixedDollar:
					return GetFixedDollarsAmount();
				case (int)PayrollUtility.StandardCalculationBasis.UserEntered:
					return GetUserEnteredAmount();
				case (int)PayrollUtility.StandardCalculationBasis.AtoDefault:
					return GetAtoDefaultPercentageAmount(threshold);
				default:
					return GetPercentageAmount(threshold);
			}
		}

		private decimal GetAtoDefaultPercentageAmount(decimal threshold)
		{
			// Uses the ATO default rate for the payment date in place of the category's own
			// percentage.
			return GetPercentageAmount(VALNEVIK.Huxley.Utilities.PayrollUtility.GetAtoDefaultSuperannuationRateFromDate(_payRun.PaymentDate), threshold);
		}

		private decimal GetPercentageAmount(decimal threshold)
		{
			// A null CalculationBasisPercentage counts as 0%.
			return GetPercentageAmount(_payrollCategory.CalculationBasisPercentage.GetValueOrDefault(), threshold);
		}

		private decimal GetPercentageAmount(decimal percentage, decimal threshold)
		{
			// The employee's PreviousPaysThisMonth is passed along with the exclusion, percentage
			// and threshold.
			return PayrollCategory.PaymentTotal(_payRun, _payrollCategory, _payrollCategory.Exclusion.GetValueOrDefault(), percentage, threshold, _employeePaymentTemplate, _employeePayrollDetails, _payrollHistories, _employeePayrollDetails.PreviousPaysThisMonth);
		}

		private decimal GetUserEnteredAmount()
		{
			// Only user-defined superannuation lines in the employee's standard pay that target
			// this category count, and null amounts add 0. Example: lines of 50 and 25, with one
			// standard pay and one leave-in-advance pay, give (50 + 25) × 2 = 150.
			var payrollRateLines = _employeePayrollDetails.StandardPay
				.OfType<IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine>()
				.Where(l => l.SuperannuationExpensePayrollCategoryId == _payrollCategory.Id);
			var pays = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;
			return payrollRateLines.Sum(l => l.Amount.GetValueOrDefault()) * pays;
		}

		private decimal GetFixedDollarsAmount()
		{
			var pays = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;

			// The stored CalculationBasisPeriod goes through SuperToGlobalPeriodMapping because
			// its numbering differs from StandardTimePeriods: stored 1 means Month (enum value 2)
			// and stored 3 means Hour (enum value 1). A null period reads as 0, PayPeriod; an
			// unmapped value throws KeyNotFoundException.
			return PayrollCategory.BaseGetFixedAmount(_payrollCategory.Id, _payRun, _payrollCategory.Type,
				_payrollCategory.CalculationBasisAmount.GetValueOrDefault(), SuperToGlobalPeriodMapping[_payrollCategory.CalculationBasisPeriod.GetValueOrDefault()], _employeePayrollDetails,
				_employeePaymentTemplate, _payrollSettings.DefaultSalaryWagesPayrollCategoryId, _payrollHistories, pays);
		}

		private decimal GetLimitedAmount(decimal amount)
		{
			// LimitBasisPeriod is translated through SuperToGlobalPeriodLimitMapping, which has
			// the same entries as the period mapping; null limit type, amount and percentage count
			// as 0.
			return PayrollCategory.GetLimitedAmount(_payrollCategory, _payRun, _employeePaymentTemplate, _payrollCategory.LimitType.GetValueOrDefault(),
				SuperToGlobalPeriodLimitMapping[_payrollCategory.LimitBasisPeriod.GetValueOrDefault()], _payrollCategory.LimitAmount.GetValueOrDefault(), _payrollCategory.LimitPercentage.GetValueOrDefault(),
				amount, _payrollCategory.Type, _employeePayrollDetails, _payrollSettings.DefaultSalaryWagesPayrollCategoryId, _payrollHistories);
		}

		/// <summary>
		/// Applies only to ATO-default contribution categories on weekly runs, for employees under
		/// 18 at the payment date who have an hourly wage line in an associated category. Example:
		/// 30 hours gives true and a zero expense, while 30.5 hours gives false.
		/// </summary>
		private bool NeedSetSuperannuationGuaranteeForEmployeeUnderEighteensToZero()
		{
			if (_payrollCategory?.ContributionBasis == (int)PayrollUtility.StandardCalculationBasis.AtoDefault)
			{
				if (_payRun.PaymentFrequency == EmployeePaymentFrequency.Weekly
					&& IsEmployeeUnderEighteens(_employeePayrollDetails.DateOfBirth, _payRun.PaymentDate)
					&& HasHourlyWagePayrollCategory())
				{

					// Hours are totalled over the template lines of the associated calculation
					// categories only.
					var totalHours =
						PayrollCategory.GetTotalHours(_employeePaymentTemplate,
							_payrollCategory.AssociatedCalculationPayrollCategoryIds);

					return totalHours <= 30;
				}
			}

			return false;
		}

		private bool IsEmployeeUnderEighteens(DateTime? dateOfBirth, DateTime paymentDate)
		{
			// A missing date of birth counts as 18 or over, so the zero rule cannot apply.
			return dateOfBirth.HasValue && VALNEVIK.Huxley.Utilities.DateUtility.GetAge(dateOfBirth.Value, paymentDate) < 18;
		}

		private bool HasHourlyWagePayrollCategory()
		{
			// Like ApplyAnnualSuperCap, a null list of associated categories counts as none.
			return _employeePaymentTemplate.Lines
				.OfType<IEmployeePaymentTemplateHourlyWagesLine>()
				.Any(l => _payrollCategory.AssociatedCalculationPayrollCategoryIds?.Contains(l.HourlyWagesPayrollCategoryId) == true);
		}
	}
}
