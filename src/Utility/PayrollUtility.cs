/*
 * Shared payroll helpers: null-on-miss dictionary lookups, a packed ulong key for payment
 * histories, the enums whose ordinals superannuation code compares with stored ints, per-frequency
 * tables, tax-table lookups, a migration of matching percentage contributions onto the ATO-default
 * basis, and the choice of default final-pay categories by termination reason. GetTaxTableById
 * caches the list it is given in a static field, and GetTaxTableByDescriptionForFinalPaySTSL
 * searches that cached list, so the former must be called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.ARLive.Dynamic;

namespace VALNEVIK.ARLive.PayrollEngine.Utility
{
	public static class PayrollUtility
	{
		/// <summary>
		/// Static and shared by all callers; it is assigned only in GetTaxTableById.
		/// </summary>
		private static IList<ITaxTableProjection> TaxTables;

		/// <summary>
		/// Only Voluntary has an entry, so GetDefaultFinalPayPayrollCategories throws for every
		/// other reason.
		/// </summary>
		private static readonly Dictionary<TerminationReason, string[]> TerminationReasonToDefaultFinalPayPayrollCategoriesMap = new Dictionary<TerminationReason, string[]> {
			{ TerminationReason.Voluntary, new [] { "FP: Unused AL - ULT" } }
		};

		public static ulong CreateEmployeePaymentHistoryKey(int employeePayrollDetailsId, int payrollCategoryId)
		{
			// The employee details id fills the high 32 bits and the category id the low 32 bits;
			// for example, ids 3 and 7 give 3 × 4294967296 + 7 = 12884901895.
			return ( ( ulong ) employeePayrollDetailsId << 32 ) + ( ulong ) payrollCategoryId;
		}

		/// <summary>
		/// Extension lookup that returns null instead of throwing when the key is absent;
		/// GetPayrollCategoryById behaves the same way for categories.
		/// </summary>
		public static IEmployeePayrollDetailProjection GetEmployeePayrollDetailsByEmployeeId(this IDictionary<int, IEmployeePayrollDetailProjection> dictionary, int employeeId)
		{
			IEmployeePayrollDetailProjection result;
			if (dictionary.TryGetValue(employeeId, out result))
			{
				return result;
			}
			return null;
		}

		public static IPayrollCategoryProjection GetPayrollCategoryById(this IDictionary<int, IPayrollCategoryProjection> dictionary, int payrollCategoryId)
		{
			IPayrollCategoryProjection result;
			if (dictionary.TryGetValue(payrollCategoryId, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// This order differs from the integers stored on categories, which is why
		/// SuperannuationExpense maps periods through dictionaries rather than casting.
		/// </summary>
		public enum StandardTimePeriods
		{
			PayPeriod,
			Hour,
			Month,
			Year,
			Quarter
		}

		/// <summary>
		/// Ordinals 0–3 are compared directly with the stored CalculationBasis and
		/// ContributionBasis integers.
		/// </summary>
		public enum StandardCalculationBasis
		{
			UserEntered,
			Percent,
			FixedDollar,
			AtoDefault
		}

		public enum StandardCalculationLimitType
		{
			UserEntered,
			Percentage,
			FixedDollar
		}

		/// <summary>
		///     A mapping between the number of pays in a year and the appropriate frequency of pay.
		/// </summary>
		public static readonly Dictionary<FrequencyOfPay, int> PaysPerYear = new Dictionary<FrequencyOfPay, int>
		{
			{ FrequencyOfPay.Weekly, 52 },
			{ FrequencyOfPay.Fortnightly, 26 },
			{ FrequencyOfPay.Monthly, 12 },
			{ FrequencyOfPay.TwiceMonthly, 24 },
			{ FrequencyOfPay.Quarterly, 4 }
		};

		/// <summary>
		/// Count of each range in one year; other RangeType values have no entry, and the indexer
		/// throws KeyNotFoundException for them.
		/// </summary>
		public static Dictionary<RangeType, decimal> RangePerYear = new Dictionary<RangeType, decimal>
		{
			{ RangeType.Month, 12 },
			{ RangeType.Quarter, 4 },
			{ RangeType.Year, 1 }
		};

		/// <summary>
		///     A mapping between the rebate percentage and the appropriate frequency of pay.
		/// </summary>
		public static readonly Dictionary<FrequencyOfPay, decimal> RebatePercent = new Dictionary<FrequencyOfPay, decimal>
		{
			{ FrequencyOfPay.Weekly, 0.019m },
			{ FrequencyOfPay.Fortnightly, 0.038m },
			{ FrequencyOfPay.Monthly, 0.083m },
			{ FrequencyOfPay.TwiceMonthly, 0.042m },
			{ FrequencyOfPay.Quarterly, 0.25m }
		};

		/// <summary>
		/// Maps each description ending in "+ FS" to the same description without that suffix; an
		/// unknown description makes the indexer in GetTaxTableByDescriptionForFinalPaySTSL throw,
		/// and IsSTSLTaxTable tests for the key.
		/// </summary>
		private static readonly Dictionary<string, string> _taxTableFinalPaySTSLFlipper = new Dictionary<string, string>
		{
			{ "Tax Free Threshold + FS", "Tax Free Threshold" },
			{ "No Tax Free Threshold + FS", "No Tax Free Threshold" },
			{ "Foreign Resident + FS", "Foreign Resident" },
			{ "Full Medicare Exemption + FS", "Full Medicare Exemption" },
			{ "Half Medicare Exemption + FS", "Half Medicare Exemption" }
		};

		public static ITaxTableProjection GetTaxTableById(this IList<ITaxTableProjection> taxTables, int? taxTableId)
		{
			TaxTables = taxTables;

			return taxTables.FirstOrDefault(l => l.Id == taxTableId);
		}

		public static bool IsSTSLTaxTable(string description)
		{
			return _taxTableFinalPaySTSLFlipper.Keys.Contains(description);
		}
		public static ITaxTableProjection GetTaxTableByDescriptionForFinalPaySTSL(string description)
		{
			// Searches the list cached by the latest GetTaxTableById call and returns null if no
			// table has the unsuffixed description.
			return TaxTables.FirstOrDefault(l => l.Description == _taxTableFinalPaySTSLFlipper[description]);
		}

		public static IEnumerable<IPayrollCategoryProjection> SuperGuaranteeCalculationBasisMigration(IEnumerable<IPayrollCategoryProjection> payrollCategories,
			int defaultGrossWagesPayrollCategoryId, decimal minmumRate, decimal maxmumRate)
		{
			// A null CalculationBasisPercentage fails both lifted comparisons, so such categories
			// are never selected; the rate bounds are inclusive.
			var payrollCategoriesForUpdate = payrollCategories.Where(x =>
				x.Type == PayrollCategoryType.Contribution
				&& x.ContributionBasis == (int)StandardCalculationBasis.AtoDefault
				&& x.CalculationBasis == (int)StandardCalculationBasis.Percent
				&& x.CalculationBasisPayrollCategoryId == defaultGrossWagesPayrollCategoryId
				&& x.CalculationBasisPercentage >= minmumRate
				&& x.CalculationBasisPercentage <= maxmumRate).ToList();

			var updatedPayrollCategories = new List<IPayrollCategoryProjection>();

			payrollCategoriesForUpdate.ForEach(payrollCategory =>
			{
				// The basis is set on the value returned by CloneFactory.Copy, not on the input
				// element, and only those results are returned.
				var cloned = CloneFactory.Copy<IPayrollCategoryProjection, IPayrollCategoryProjection, IPayrollCategoryProjection>(payrollCategory);
				cloned.CalculationBasis = (int)StandardCalculationBasis.AtoDefault;
				updatedPayrollCategories.Add(cloned);
			});

			return updatedPayrollCategories;
		}

		public static IEnumerable<IPayrollCategoryProjection> GetDefaultFinalPayPayrollCategories(List<IPayrollCategoryProjection> payrollCategories, TerminationReason terminationReason)
		{
			if (!TerminationReasonToDefaultFinalPayPayrollCategoriesMap.ContainsKey(terminationReason))
			{
				throw new HuxleyApplicationException(ExceptionCodes.ALGXInvalidOperation,
					"Termination reason should be Voluntary");
			}

			string[] defaultPayrollCategories = TerminationReasonToDefaultFinalPayPayrollCategoriesMap[terminationReason];

			// Returns a deferred query of system categories whose description is in the reason's
			// list; it is evaluated when enumerated.
			return payrollCategories.Where(p => p.IsSystem && defaultPayrollCategories.Contains(p.Description));
		}
	}
}
