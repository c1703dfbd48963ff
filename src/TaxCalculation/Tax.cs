/*
 * Works out the withholding tax for one employee's payment template in a pay run. The constructor
 * validates all inputs first and then settles the tax table, a step that depends on the pay run
 * already being stored. CalculateAmount is the entry point. It sends regular pays to
 * CalculateTaxAmount. Final pays go to CalculateFinalPayTaxAmount, which taxes the final-pay line
 * total either as ordinary wages, at a marginal rate, or at the lower of marginal and a fixed 32%
 * rate. CalculateTaxAmount picks a calculator by table, then applies rebates and extra tax.
 */
namespace VALNEVIK.ARLive.PayrollEngine.TaxCalculation
{
    #region using statements...

    using System;
    using System.Collections.Generic;
    using VALNEVIK.ARLive.PayrollEngine.Utility;
    using VALNEVIK.Huxley.API.DTO;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums.Payroll;
    using VALNEVIK.Huxley.API.Extensions;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    public class Tax
    {
        /// <summary>
        /// Supplies the taxable wage lines and, for final pays, the normal gross pay.
        /// </summary>
        private readonly IEmployeePaymentTemplate _employeePaymentTemplate;

        private readonly IPayRun _payRun;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;
        /// <summary>
        /// Categories whose template amounts count toward taxable wages; an empty array makes
        /// CalculateAmount return zero.
        /// </summary>
        private readonly int[] _associatedTaxPayrollCategoryIds;
        /// <summary>
        /// May differ from the table passed in, because GetTaxScale swaps in the final-pay variant
        /// of an STSL table.
        /// </summary>
        private readonly ITaxTableProjection _taxScale;
        private readonly IEmployeePayrollDetailProjection _employeePayrollDetails;

        public Tax(IPayRun payRun, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, int[] associatedTaxPayrollCategoryIds, ITaxTableProjection taxScale, IEmployeePayrollDetailProjection employeePayrollDetails, IEmployeePaymentTemplate employeePaymentTemplate)
        {
            ValidateArgumentsForTax(payRun, payrollCategories, payrollHistories, associatedTaxPayrollCategoryIds, taxScale, employeePayrollDetails, employeePaymentTemplate);
            _payRun = payRun;
            _payrollCategories = payrollCategories;
            _payrollHistories = payrollHistories;
            _associatedTaxPayrollCategoryIds = associatedTaxPayrollCategoryIds;
            // Must come after the _payRun assignment: GetTaxScale reads _payRun.PaymentFrequency
            // and would throw a NullReferenceException while _payRun is still null.
            _taxScale = GetTaxScale(taxScale);
            _employeePayrollDetails = employeePayrollDetails;
            _employeePaymentTemplate = employeePaymentTemplate;
        }
        
        /// <summary>
        /// Any null argument raises an ArgumentNullException that names no parameter, so the
        /// exception does not say which one was missing.
        /// </summary>
        private static void ValidateArgumentsForTax(IPayRun payRun, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, int[] associatedTaxPayrollCategoryIds, ITaxTableProjection taxScale, IEmployeePayrollDetailProjection employeePayrollDetails, IEmployeePaymentTemplate employeePaymentTemplate)
        {
            if (payRun == null || payrollCategories == null || payrollHistories == null || associatedTaxPayrollCategoryIds == null ||
                taxScale == null || employeePayrollDetails == null || employeePaymentTemplate == null)
            {
                throw new ArgumentNullException();
            }

            // The wages are averaged over the pays in this run, so a run with none is refused.
            if (payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod <= 0)
            {
                throw new ArgumentException("The total pays this pay cannot be 0");
            }
        }

        /// <summary>
        /// Swaps the table only for a final pay whose description PayrollUtility.IsSTSLTaxTable
        /// accepts, looking up the replacement by that same description. Any other table is
        /// returned unchanged.
        /// </summary>
        public ITaxTableProjection GetTaxScale(ITaxTableProjection taxScale)
        {
            //This logic is to ensure the short term STSL different rates are correctly handled
            if (_payRun.PaymentFrequency == EmployeePaymentFrequency.FinalPay &&
                PayrollUtility.IsSTSLTaxTable(taxScale.Description))
            {
                return PayrollUtility.GetTaxTableByDescriptionForFinalPaySTSL(taxScale.Description);
            }

            return taxScale;
        }

        /// <summary>
        /// Returns zero without reading the template when no categories are associated, and zero
        /// again when their taxable wages total zero or less. Past that point, totalWages feeds
        /// only the regular path; normalGrossPay, which is zero when unset, is used only by the
        /// final-pay path.
        /// </summary>
        public decimal CalculateAmount()
        {
            if (_associatedTaxPayrollCategoryIds.Length == 0)
            {
                return decimal.Zero;
            }

            decimal totalWages = TaxCalculationUtility.CalculateTotalTaxableWages(_employeePaymentTemplate, _associatedTaxPayrollCategoryIds);

            // Gross pay only used for final pays
            decimal totalPaysThisPay = _payRun.LeaveInAdvancePeriod + _payRun.StandardPayPeriod;
            decimal normalGrossPay = _employeePaymentTemplate.FinalPayNormalGrossPay ?? decimal.Zero;

            if (totalWages <= decimal.Zero)
            {
                return decimal.Zero;
            }

            return _payRun.PaymentFrequency == EmployeePaymentFrequency.FinalPay
                ? CalculateFinalPayTaxAmount(totalPaysThisPay, normalGrossPay, _payrollCategories)
                : CalculateTaxAmount(totalPaysThisPay, totalWages);
        }

        /// <summary>
        /// Picks one calculator in this order: withholding variation, flat treatment, an exact and
        /// case-sensitive "Working Holiday Maker" description, then the default scale by pay
        /// frequency. Because of that order, a Working Holiday Maker table marked for flat
        /// treatment is taxed as flat. The chosen tax has rebates applied first, and the rebated
        /// figure is then passed to the extra-tax step.
        /// </summary>
        public virtual decimal CalculateTaxAmount(decimal totalPaysThisPay, decimal totalWages)
        {
            decimal tax;
            if (_taxScale.UseWithholdingVariation())
            {
                var withholdingCalculator = new WithholdingVariationTax();
                tax = withholdingCalculator.CalculateTax(totalWages, _employeePayrollDetails.WithholdingVariationRate);
            }
            else if (_taxScale.FlatTaxTreatment)
            {
                var flatTaxCalculator = new FlatTax(_taxScale);
                tax = flatTaxCalculator.CalculateTax(totalWages);
            }
            // We need the following IF conditions to calculate Working Holiday Maker tax
            // because WHM can be paid annually or quarterly
            else if (_taxScale.Description.Equals("Working Holiday Maker"))
            {
                var whmCalculator = new WorkingHolidayMakerTax(_taxScale, _employeePayrollDetails, _payrollHistories,
                    _payrollCategories, _associatedTaxPayrollCategoryIds);
                tax = whmCalculator.CalculateTax(totalPaysThisPay, totalWages);
            }
            else
            {
                var defaultTaxCalculator = new DefaultTax(_taxScale);
                tax = defaultTaxCalculator.CalculateTax(totalPaysThisPay, totalWages,
                                                        _employeePayrollDetails.PayFrequency);
            }

            return TaxCalculationUtility.CalculateWithEmployeeExtraTax(
                TaxCalculationUtility.CalculateWithRebates(tax,
                                                           totalPaysThisPay,
                                                           _employeePayrollDetails.TotalRebates,
                                                           _employeePayrollDetails.PayFrequency),
                _employeePayrollDetails.ExtraTax, totalWages, totalPaysThisPay);
        }

        /// <summary>
        /// The parameter named _payrollCategories hides the field of the same name, so the
        /// dictionary passed in is the one that gets used. No-TFN and Working Holiday Maker tables
        /// tax the final-pay total as ordinary wages before the negative check, so that check does
        /// not apply to them. For every other table, a negative total gives zero, and a total of
        /// 300 or more uses only the marginal rate.
        /// </summary>
        public decimal CalculateFinalPayTaxAmount(decimal totalPaysThisPay, decimal normalGrossPay, IDictionary<int, IPayrollCategoryProjection> _payrollCategories)
        {
            decimal totalAnnualLeaveAmount =
                TaxCalculationUtility.GetTotalAmountOfFinalPayLines(_employeePaymentTemplate, _associatedTaxPayrollCategoryIds, _payrollCategories);

            // These are exact, case-sensitive matches; a null description skips the branch
            // entirely.
            if (_taxScale.Description != null &&
                (_taxScale.Description.Equals("No Tax File Number Foreign Resident") || 
                _taxScale.Description.Equals("No Tax File Number Resident") ||
                _taxScale.Description.Equals("No Tax File Number Working Holiday Maker") || 
                _taxScale.Description.Equals("Working Holiday Maker") ||
                _taxScale.Description.Equals("Working Holiday Maker - Registered") ||
                _taxScale.Description.Equals("Working Holiday Maker - Not Registered")))
            {
                return CalculateTaxForNoTaxFileNumberEmployeesAndWorkingHolidayMakers(totalPaysThisPay, totalAnnualLeaveAmount);
            }

            if (totalAnnualLeaveAmount < decimal.Zero) return decimal.Zero;

            decimal taxByMarginalRate = CalculateTaxOfFinalPayByMarginalRate(totalAnnualLeaveAmount, totalPaysThisPay, normalGrossPay);

            if (totalAnnualLeaveAmount >= 300)
            {
                return taxByMarginalRate;
            }

            // Only reached below 300; the smaller of the two results wins, so a marginal 50 beats
            // a fixed 64.
            decimal fixedRateTax = CalculateTaxOfFinalPayByFixedRate(totalAnnualLeaveAmount);

            return (taxByMarginalRate < fixedRateTax) ? taxByMarginalRate : fixedRateTax;
        }

        /// <summary>
        /// Spreads the final-pay total across a year of pays, taxes the normal gross pay with and
        /// without that per-pay share, and scales the difference back up by the number of pays. For
        /// example, with 52 pays a year a total of 5200 gives 100 per pay, and the result is (tax
        /// on normal + 100 − tax on normal) × 52, rounded.
        /// </summary>
        private decimal CalculateTaxOfFinalPayByMarginalRate(decimal totalAnnualLeaveAmount, decimal totalPaysThisPay, decimal normalGrossPay)
        {
            int paysPerYear = PayrollUtility.PaysPerYear[_employeePayrollDetails.PayFrequency];
            decimal wagePerPayPeriod = GetWagePerPayPeriod(totalAnnualLeaveAmount, paysPerYear);

            return ((CalculateTaxOnTotalGrossWages(totalPaysThisPay, normalGrossPay, wagePerPayPeriod) - CalculateTaxOnNormalGrossPay(totalPaysThisPay, normalGrossPay)) * paysPerYear).Round();
        }

        /// <summary>
        /// For example, a total of 200 gives 200 × 0.32 = 64.00.
        /// </summary>
        private decimal CalculateTaxOfFinalPayByFixedRate(decimal totalAnnualLeaveAmount)
        {
            const decimal FIXED_RATE = 0.32m;
            // We floor the total annual leave amount here and then round the result
            return (totalAnnualLeaveAmount.FloorToZero() * FIXED_RATE).Round();
        }


        /// <summary>
        /// Virtual hook for the no-TFN and Working Holiday Maker final-pay branch; by default it
        /// taxes the amount exactly like a regular pay.
        /// </summary>
        public virtual decimal CalculateTaxForNoTaxFileNumberEmployeesAndWorkingHolidayMakers(decimal totalPaysThisPay, decimal totalWages)
        {
            return CalculateTaxAmount(totalPaysThisPay, totalWages);
        }

        /// <summary>
        /// Decimal division followed by FloorToZero on the quotient; a paysPerYear of zero would
        /// throw a DivideByZeroException.
        /// </summary>
        private decimal GetWagePerPayPeriod(decimal totalAnnualLeaveAmount, int paysPerYear)
        {
            return (totalAnnualLeaveAmount / paysPerYear).FloorToZero();
        }

        /// <summary>
        /// Both this method and CalculateTaxOnTotalGrossWages are virtual and call
        /// CalculateTaxAmount with the same totalPaysThisPay, so rebates and extra tax are applied
        /// to both sides of the marginal difference.
        /// </summary>
        public virtual decimal CalculateTaxOnNormalGrossPay(decimal totalPaysThisPay, decimal normalGrossPay)
        {
            return CalculateTaxAmount(totalPaysThisPay, normalGrossPay);
        }

        public virtual decimal CalculateTaxOnTotalGrossWages(decimal totalPaysThisPay, decimal normalGrossPay, decimal wagePerPayPeriod)
        {
            decimal totalGrossWages = normalGrossPay + wagePerPayPeriod;
            return CalculateTaxAmount(totalPaysThisPay, totalGrossWages);
        }
    }
}
