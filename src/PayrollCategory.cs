/*
 * Works out per-pay amounts, caps, limits and threshold-based percentage charges for payroll
 * categories, using an employee's payment template lines and the category register history. Fixed
 * amounts can be set per pay period or per hour, or spread over a month, quarter or year; the
 * spread amounts are capped against what the history already shows paid in that range. Limits come
 * from a user-entered, percentage or fixed-dollar rule and are applied to a raw amount with
 * Math.Min. Percentage charges combine this pay's associated lines with this month's registered
 * amounts, and catch up when a threshold has not yet been reached. All members are static and
 * share no state, and history lookups go through a key built from the employee detail id and the
 * category id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrightSword.SwissKnife;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.ARLive.PayrollEngine
{
    /// <summary>
    /// Stateless helpers; every input, including the register history dictionary, is passed in on
    /// each call.
    /// </summary>
    public class PayrollCategory
    {
        /// <summary>
        /// Chooses the calculation by basis period. Per pay period multiplies the amount by
        /// totalPaysThisPay, so 50 with two pays gives 100. Per hour also multiplies by the
        /// template hours. Month, quarter and year spread the amount per pay and cap it against the
        /// range. Any other period leaves the result at 0.
        /// </summary>
        public static decimal BaseGetFixedAmount(
            int payrollCategoryId,
            IPayRun payrun,
            PayrollCategoryType payrollCategoryType,
            decimal calculationBasisAmount,
            PayrollUtility.StandardTimePeriods calculationBasisPeriod,
            IEmployeePayrollDetailProjection employeePayrollDetails,
            IEmployeePaymentTemplate employeePaymentTemplate,
            int defaultSalaryWagesPayrollCategoryId,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            decimal totalPaysThisPay)
        {
            var result = 0M;
            switch (calculationBasisPeriod)
            {
                case PayrollUtility.StandardTimePeriods.PayPeriod:

                    result = calculationBasisAmount * totalPaysThisPay;
                    break;

                case PayrollUtility.StandardTimePeriods.Hour:

                    // includeGrossWages takes its default of true here, so salaried weekly hours
                    // count. For example 10 per hour × 38 hours × 1 pay gives 380.
                    result = (calculationBasisAmount * GetPaymentHours(payrollCategoryType, employeePayrollDetails,
                                 employeePaymentTemplate, defaultSalaryWagesPayrollCategoryId) *
                              totalPaysThisPay);
                    break;

                case PayrollUtility.StandardTimePeriods.Month:

                    result = BaseGetFixedCalculatedAmount(payrollCategoryId,
                        calculationBasisAmount,
                        employeePayrollDetails,
                        RangeType.Month, payrollHistories, totalPaysThisPay, payrun.PaymentDate);
                    break;

                case PayrollUtility.StandardTimePeriods.Year:

                    result = BaseGetFixedCalculatedAmount(payrollCategoryId, calculationBasisAmount, employeePayrollDetails,
                        RangeType.Year, payrollHistories, totalPaysThisPay, payrun.PaymentDate);
                    break;

                case PayrollUtility.StandardTimePeriods.Quarter:

                    result = BaseGetFixedCalculatedAmount(payrollCategoryId, calculationBasisAmount, employeePayrollDetails,
                        RangeType.Quarter, payrollHistories, totalPaysThisPay, payrun.PaymentDate);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts an amount set for a whole month, quarter or year into this run's share. The
        /// share is capped so that what was already paid in the range plus this pay never goes past
        /// the range amount.
        /// </summary>
        private static decimal BaseGetFixedCalculatedAmount(
            int payrollCategoryId,
            decimal calculationBasisAmount,
            IEmployeePayrollDetailProjection employeePayrollDetails,
            RangeType rangeType,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            decimal totalPaysThisPay,
            DateTime paymentDate)
        {
            // The cap is the full range amount, not the per-pay share, so earlier pays in the same
            // range count against it.
            var upperLimit = calculationBasisAmount;

            // Reads what the register history already shows for this employee and category in the
            // range around the payment date.
            var previouslyPaid = GetExistingPayment(payrollHistories, employeePayrollDetails.Id, payrollCategoryId, rangeType, paymentDate);

            // Annualises the range amount with RangePerYear, divides it by the pays per year for
            // the employee's frequency, and then multiplies by the pays in this run.
            var thisPay = ((calculationBasisAmount * PayrollUtility.RangePerYear[rangeType])
                               / PayrollUtility.PaysPerYear[employeePayrollDetails.PayFrequency]) * totalPaysThisPay;
            var result = GetCappedPaymentAmount(upperLimit, previouslyPaid, thisPay);
            return result;
        }

        /// <summary>
        /// Sums the Hours of every hourly wages line. For amount lines it adds WeeklyPayPeriodHours
        /// only when includeGrossWages is set, the category is GrossWages, the employee is salaried
        /// and the line belongs to the default salary category. For example, hourly lines of 8 and
        /// 4 plus one such salary line with 38 weekly hours give 50.
        /// </summary>
        public static decimal GetPaymentHours(PayrollCategoryType payrollCategoryType,
            IEmployeePayrollDetailProjection employeePayrollDetails, IEmployeePaymentTemplate employeePaymentTemplate,
            int defaultSalaryWagesPayrollCategoryId, bool includeGrossWages = true)
        {
            var result = 0M;

            foreach (var line in employeePaymentTemplate.Lines)
            {
                // The hourly check comes first and ends in continue, so a line matching both
                // interfaces is only counted for its hours.
                var hoursLine = line as IEmployeePaymentTemplateHourlyWagesLine;
                if (hoursLine != null)
                {
                    result = result + hoursLine.Hours;
                    continue;
                }

                // Lines that are neither hourly nor amount lines add nothing.
                var amountLine = line as IEmployeePaymentTemplateLine;
                if (amountLine != null)
                {
                    if ((includeGrossWages && payrollCategoryType == PayrollCategoryType.GrossWages)
                        && employeePayrollDetails.PayBasis == EmployeePayBasis.Salaried
                        && amountLine.PayrollCategoryId == defaultSalaryWagesPayrollCategoryId)
                    {
                        // This is added once for each matching line, so two default salary lines
                        // add the weekly hours twice.
                        result = result + employeePayrollDetails.WeeklyPayPeriodHours;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Dispatches on the range. Month reads the register for the payment date's month, quarter
        /// sums three months, and year sums every register held. Any other range gives 0.
        /// </summary>
        public static decimal GetExistingPayment(IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, int employeePayrollDetailsId,
            int payrollCategoryId, RangeType rangeType, DateTime paymentDate)
        {
            var result = 0M;
            switch (rangeType)
            {
                case RangeType.Month:

                    result = GetExistingMonthlyPayment(payrollHistories, employeePayrollDetailsId, payrollCategoryId, paymentDate);
                    break;

                case RangeType.Quarter:

                    result = GetExistingQuarterlyPayment(payrollHistories, employeePayrollDetailsId, payrollCategoryId,
                        paymentDate);
                    break;

                case RangeType.Year:

                    result = GetExistingYearlyPayment(payrollHistories, employeePayrollDetailsId, payrollCategoryId);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns null when the dictionary has no entry for the employee and category pair.
        /// Callers chain Maybe on the result instead of dereferencing it directly.
        /// </summary>
        private static IEmployeePayrollCategoryRegistersProjection GetHistoryProjection(IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            int employeePayrollDetailsId, int payrollCategoryId)
        {
            var key = PayrollUtility.CreateEmployeePaymentHistoryKey(employeePayrollDetailsId, payrollCategoryId);

            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for a pair
            // with no history.
            if (!payrollHistories.TryGetValue(key, out IEmployeePayrollCategoryRegistersProjection historyProjection)) return null;

            return historyProjection;
        }

        private static decimal GetExistingMonthlyPayment(IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            int employeePayrollDetailsId,
            int payrollCategoryId, DateTime paymentDate)
        {
            // The index from DateUtility is matched against each register's Month. FirstOrDefault
            // takes the first match, so any later register for the same month is ignored.
            var monthIndex = DateUtility.ConvertMonthToIndex(paymentDate);
            var result =
                GetHistoryProjection(payrollHistories, employeePayrollDetailsId, payrollCategoryId)
                    .Maybe(l => l.Registers.FirstOrDefault(r => r.Month == monthIndex))
                    .Maybe(l => l.Amount);

            return result;
        }

        private static decimal GetExistingQuarterlyPayment(IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            int employeePayrollDetailsId, int payrollCategoryId, DateTime paymentDate)
        {
            // Starts at the month that DateUtility returns for the quarter of the payment date, in
            // the payment date's year. If it returns 7, the July, August and September registers
            // are summed, including months after the payment date.
            var month = DateUtility.GetFirstMonthOfQuarter(paymentDate.Month);
            var result = 0M;
            // Day 1 keeps AddMonths from clamping. The loop variable i only counts three passes,
            // and the date passed on each pass is monthToCheck.
            var monthToCheck = new DateTime(paymentDate.Year, month, 1);

            for (var i = month; i <= month + 2; i++)
            {
                result = result + GetExistingMonthlyPayment(payrollHistories, employeePayrollDetailsId, payrollCategoryId,
                    monthToCheck);
                monthToCheck = monthToCheck.AddMonths(1);
            }

            return result;
        }

        private static decimal GetExistingYearlyPayment(IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories,
            int employeePayrollDetailsId, int payrollCategoryId)
        {
            // No date filter is applied here, so every register in the projection counts towards
            // the year, whatever its month.
            return GetHistoryProjection(payrollHistories, employeePayrollDetailsId, payrollCategoryId)
                .Maybe(l => l.Registers.Sum(r => r.Amount));
        }

        /// <summary>
        /// Caps a positive payment so the range total stays within upperLimit. With a limit of
        /// 1000, 900 already paid and 250 this pay, the result is 100. With 1000 already paid it is
        /// 0, and with 300 paid it is the full 250.
        /// </summary>
        private static decimal GetCappedPaymentAmount(decimal upperLimit, decimal previouslyPaid, decimal thisPay)
        {
            if (thisPay < 0)
            {
                // Deductions are not subject to limit testing
                return thisPay;
            }

            if (previouslyPaid >= upperLimit) return 0;

            // Only the remaining headroom is returned once this pay would cross the limit.
            if (previouslyPaid + thisPay > upperLimit)
            {
                return upperLimit - previouslyPaid;
            }

            return thisPay;
        }

        /// <summary>
        /// Clamps a raw amount to the category's limit. With a null or unrecognised limitType the
        /// limit is 0, so a positive raw amount comes back as 0, while a negative one passes
        /// through because Min keeps the smaller value.
        /// </summary>
        public static decimal GetLimitedAmount(IPayrollCategoryProjection payrollCategory,
            IPayRun payRun,
            IEmployeePaymentTemplate employeePaymentTemplate,
            int? limitType,
            PayrollUtility.StandardTimePeriods limitBasisPeriod,
            decimal limitAmount,
            decimal limitPercentage,
            decimal rawUnlimitedAmount,
            PayrollCategoryType payrollCategoryType,
            IEmployeePayrollDetailProjection employeePayrollDetails,
            int defaultSalaryWagesPayrollCategoryId,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            var limit = GetPayrollCategoryLimit(payrollCategory, payRun, employeePaymentTemplate, limitType, limitBasisPeriod,
                limitAmount, limitPercentage, payrollCategoryType, employeePayrollDetails, defaultSalaryWagesPayrollCategoryId,
                payrollHistories);

            return Math.Min(rawUnlimitedAmount, limit);
        }

        /// <summary>
        /// Turns the limit rule into an amount. UserEntered gives decimal.MaxValue, so Math.Min in
        /// the caller returns the raw amount unchanged. The percentage and fixed-dollar limits are
        /// floored at 0.
        /// </summary>
        public static decimal GetPayrollCategoryLimit(IPayrollCategoryProjection payrollCategory,
            IPayRun payRun,
            IEmployeePaymentTemplate employeePaymentTemplate,
            int? limitType,
            PayrollUtility.StandardTimePeriods limitBasisPeriod,
            decimal limitAmount,
            decimal limitPercentage,
            PayrollCategoryType payrollCategoryType,
            IEmployeePayrollDetailProjection employeePayrollDetails,
            int defaultSalaryWagesPayrollCategoryId,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            var limit = 0M;

            if (limitType != null)
            {
                switch (limitType.GetValueOrDefault())
                {
                    case (int)PayrollUtility.StandardCalculationLimitType.UserEntered:
                        // amount = amount (no limit)
                        limit = decimal.MaxValue;
                        break;

                    case (int)PayrollUtility.StandardCalculationLimitType.Percentage:

                        // Takes a percentage of this pay's lines in the limit-associated
                        // categories. For example, 10% of 2000 gives 200, and a negative total,
                        // such as one driven by deductions, yields a limit of 0.
                        limit = Math.Max(
                            GetPercentageAmount(employeePaymentTemplate,
                                payrollCategory.AssociatedLimitPayrollCategoryIds,
                                limitPercentage),
                            0);
                        break;

                    case (int)PayrollUtility.StandardCalculationLimitType.FixedDollar:

                        // For month, quarter and year bases this is the allowance left after
                        // earlier payments, which can go negative. The floor turns an overspent
                        // allowance into a limit of 0.
                        limit = Math.Max(
                            GetFixedDollarLimitedAmount(payrollCategory.Id, payRun, employeePaymentTemplate, limitBasisPeriod,
                                limitAmount, payrollCategoryType, employeePayrollDetails,
                                defaultSalaryWagesPayrollCategoryId,
                                payrollHistories),
                            0);
                        break;
                }
            }

            return limit;
        }

        private static decimal GetPercentageAmount(IEmployeePaymentTemplate employeePaymentTemplate, int[] associatedPayrollCategoryIds,
            decimal percentage)
        {
            var amount = GetTotalAmountForThisPay(employeePaymentTemplate, associatedPayrollCategoryIds);
            // The percentage is a whole number, so 7.5 means 7.5%.
            return amount * percentage / 100M;
        }

        /// <summary>
        /// Adds up salary, hourly, deduction and both superannuation deduction lines whose category
        /// id is in the array. Each line is added with whatever sign its Amount carries.
        /// </summary>
        public static decimal GetTotalAmountForThisPay(IEmployeePaymentTemplate employeePaymentTemplate, int[] associatedPayrollCategoryIds)
        {
            var total =
                GetTotalSalaryWage(employeePaymentTemplate, associatedPayrollCategoryIds) +
                GetTotalHourlyWage(employeePaymentTemplate, associatedPayrollCategoryIds) +
                GetTotalDeductions(employeePaymentTemplate, associatedPayrollCategoryIds) +
                GetTotalSuperannuationDeductionsBeforeTax(employeePaymentTemplate, associatedPayrollCategoryIds) +
                GetTotalSuperannuationDeductionsAfterTax(employeePaymentTemplate, associatedPayrollCategoryIds);
            return total;
        }

        /// <summary>
        /// Counts only hourly lines in the given categories. Unlike GetPaymentHours, salaried
        /// weekly hours are never added.
        /// </summary>
        public static decimal GetTotalHours(IEmployeePaymentTemplate employeePaymentTemplate, int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateHourlyWagesLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.HourlyWagesPayrollCategoryId))
                .Sum(l => l.Hours);
        }

        /// <summary>
        /// Sums the Amount of every amount line whose PayrollCategoryId is in the set.
        /// </summary>
        public static decimal GetTotalSalaryWage(IEmployeePaymentTemplate employeePaymentTemplate, int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.PayrollCategoryId))
                .Sum(l => l.Amount.Value);
        }

        public static decimal GetTotalHourlyWage(IEmployeePaymentTemplate employeePaymentTemplate, int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateHourlyWagesLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.HourlyWagesPayrollCategoryId))
                .Sum(l => l.Amount.Value);
        }

        /// <summary>
        /// Returns a lazy query, so the filter runs each time the result is enumerated and sees the
        /// Lines as they are at that time.
        /// </summary>
        public static IEnumerable<IEmployeePaymentTemplateHourlyWagesLine> GetHourlyWageLines(IEmployeePaymentTemplate employeePaymentTemplate,
            int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateHourlyWagesLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.HourlyWagesPayrollCategoryId));
        }

        /// <summary>
        /// Deduction lines are matched on DeductionPayrollCategoryId rather than PayrollCategoryId.
        /// </summary>
        public static decimal GetTotalDeductions(IEmployeePaymentTemplate employeePaymentTemplate, int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateDeductionLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.DeductionPayrollCategoryId))
                .Sum(l => l.Amount.Value);
        }

        public static decimal GetTotalSuperannuationDeductionsBeforeTax(IEmployeePaymentTemplate employeePaymentTemplate,
            int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.SuperannuationDeductionBeforeTaxPayrollCategoryId))
                .Sum(l => l.Amount.Value);
        }

        public static decimal GetTotalSuperannuationDeductionsAfterTax(IEmployeePaymentTemplate employeePaymentTemplate,
            int[] associatedPayrollCategoryIds)
        {
            return employeePaymentTemplate.Lines
                .OfType<IEmployeePaymentTemplateSuperannuationDeductionAfterTaxLine>()
                .Where(l => associatedPayrollCategoryIds.Contains(l.SuperannuationDeductionAfterTaxPayrollCategoryId))
                .Sum(l => l.Amount.Value);
        }

        /// <summary>
        /// Works out the fixed-dollar limit for this run. Pays in the run are the standard periods
        /// plus the leave-in-advance periods, so a limit of 100 per pay period with 1 standard and
        /// 2 advance periods gives 300. Month, quarter and year ignore the pay count and give the
        /// whole remaining allowance for the range. Any other period gives 0.
        /// </summary>
        private static decimal GetFixedDollarLimitedAmount(int payrollCategoryId, IPayRun payRun,
            IEmployeePaymentTemplate employeePaymentTemplate,
            PayrollUtility.StandardTimePeriods limitBasisPeriod, decimal limitAmount, PayrollCategoryType payrollCategoryType,
            IEmployeePayrollDetailProjection employeePayrollDetails, int defaultSalaryWagesPayrollCategoryId,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            var totalPaysThisPay = payRun.LeaveInAdvancePeriod + payRun.StandardPayPeriod;

            var result = 0M;
            switch (limitBasisPeriod)
            {
                case PayrollUtility.StandardTimePeriods.PayPeriod:

                    result = limitAmount * totalPaysThisPay;
                    break;

                case PayrollUtility.StandardTimePeriods.Hour:

                    // false leaves out salaried weekly hours, so only hourly wage line hours set
                    // an hourly limit; like the fixed hourly amount, it counts every pay in the run.
                    result = limitAmount * GetPaymentHours(payrollCategoryType, employeePayrollDetails,
                                 employeePaymentTemplate, defaultSalaryWagesPayrollCategoryId, false) * totalPaysThisPay;
                    break;

                case PayrollUtility.StandardTimePeriods.Month:

                    result = BaseGetFixedDollarsLimitAmount(payrollCategoryId, limitAmount,
                        employeePayrollDetails,
                        RangeType.Month, payrollHistories, payRun.PaymentDate);
                    break;

                case PayrollUtility.StandardTimePeriods.Year:

                    result = BaseGetFixedDollarsLimitAmount(payrollCategoryId,
                        limitAmount, employeePayrollDetails,
                        RangeType.Year, payrollHistories, payRun.PaymentDate);
                    break;

                case PayrollUtility.StandardTimePeriods.Quarter:

                    result = BaseGetFixedDollarsLimitAmount(payrollCategoryId,
                        limitAmount, employeePayrollDetails,
                        RangeType.Quarter, payrollHistories, payRun.PaymentDate);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the range allowance minus what history shows already paid, with no cap of its
        /// own. For example, 500 with 350 paid gives 150, and 500 with 600 paid gives -100, which
        /// GetPayrollCategoryLimit then floors to 0.
        /// </summary>
        private static decimal BaseGetFixedDollarsLimitAmount(int payrollCategoryId, decimal basisAmount,
            IEmployeePayrollDetailProjection employeePayrollDetails,
            RangeType rangeType, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, DateTime paymentDate)
        {
            var previouslyPaid = GetExistingPayment(payrollHistories, employeePayrollDetails.Id, payrollCategoryId, rangeType, paymentDate);

            var result = basisAmount - previouslyPaid;
            return result;
        }

        /// <summary>
        /// The comparison is inclusive. A threshold of 0, as GetAdjustedThreshold returns for
        /// UserEntered, is met by any non-negative monthly total.
        /// </summary>
        public static bool ThresholdExceeded(decimal adjustedThreshold, IPayrollCategoryProjection payrollCategory,
            IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePayrollDetailProjection employeePayrollDetails,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, DateTime paymentDate)
        {
            var total = TotalDependentPayrollCategoryAmountsThisMonth(payrollCategory, employeePaymentTemplate,
                employeePayrollDetails, payrollHistories, paymentDate);

            return total >= adjustedThreshold;
        }

        /// <summary>
        /// Rescales a monthly threshold to the pay frequency with monthlyThreshold × monthly pays
        /// per year / frequency pays per year. FixedDollar always scales, so a frequency with twice
        /// the monthly count of pays turns 450 into 225. UserEntered gives 0. Other bases keep the
        /// monthly figure unless the frequency has fewer pays a year than monthly, where half as
        /// many pays turns 450 into 900.
        /// </summary>
        public static decimal GetAdjustedThreshold(PayrollUtility.StandardCalculationBasis basis, decimal monthlyThreshold,
            FrequencyOfPay frequency)
        {
            var payFrequencyCount = PayrollUtility.PaysPerYear[frequency];
            var monthlyCount = PayrollUtility.PaysPerYear[FrequencyOfPay.Monthly];

            switch (basis)
            {
                case PayrollUtility.StandardCalculationBasis.FixedDollar:

                    break;

                case PayrollUtility.StandardCalculationBasis.UserEntered:

                    return 0;

                default:

                    if (payFrequencyCount >= monthlyCount) return monthlyThreshold;
                    break;
            }

            return monthlyThreshold * monthlyCount / payFrequencyCount;
        }

        /// <summary>
        /// Gives the month-to-date total for the calculation-associated categories: this pay's
        /// template lines plus each category's register for the payment date's month. For example,
        /// 1200 this pay plus registers of 800 and 300 gives 2300.
        /// </summary>
        public static decimal TotalDependentPayrollCategoryAmountsThisMonth(IPayrollCategoryProjection payrollCategory,
            IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePayrollDetailProjection employeePayrollDetails,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, DateTime paymentDate)
        {
            var totalAmountFromThisPay = GetTotalAmountForThisPay(employeePaymentTemplate,
                payrollCategory.AssociatedCalculationPayrollCategoryIds);

            var totalAmountFromPreviousPays =
                payrollCategory.AssociatedCalculationPayrollCategoryIds.Sum(dependantPayrollCategory =>
                    GetExistingPayment(payrollHistories, employeePayrollDetails.Id, dependantPayrollCategory, RangeType.Month,
                        paymentDate));

            var monthAmount = totalAmountFromThisPay + totalAmountFromPreviousPays;
            return monthAmount;
        }

        /// <summary>
        /// Charges a percentage of the associated categories' pay, less exclusions for each pay
        /// period. When there is no positive threshold, or earlier pays this month already reached
        /// it, only this pay is charged. Otherwise the whole month is recalculated and whatever
        /// this category already placed is subtracted.
        /// </summary>
        public static decimal PaymentTotal(IPayRun payRun, IPayrollCategoryProjection payrollCategory, decimal exclusionsPerPayPeriod,
            decimal percentage,
            decimal threshold, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePayrollDetailProjection employeePayrollDetails,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, decimal numberOfPreviousPaysThisMonth)
        {
            // A null list of associated categories counts as none, so there is nothing to charge.
            var associatedPayrollCategoryIds = payrollCategory.AssociatedCalculationPayrollCategoryIds ?? new int[0];
            // This total comes from the template lines; the one after it comes from the history
            // registers for the payment date's month.
            var totalAmountFromThisPay = GetTotalAmountForThisPay(employeePaymentTemplate,
                associatedPayrollCategoryIds);

            var totalAmountFromPreviousPays =
                associatedPayrollCategoryIds.Sum(dependantPayrollCategory =>
                    GetExistingPayment(payrollHistories, employeePayrollDetails.Id, dependantPayrollCategory, RangeType.Month,
                        payRun.PaymentDate));

            // Only earlier pays decide this branch. A threshold crossed within this pay goes
            // through the catch-up path, so the month's earlier, uncharged pays are included.
            if (threshold <= 0 || totalAmountFromPreviousPays >= threshold)
            {
                return CalculatePercentageAmount(totalAmountFromThisPay, percentage, exclusionsPerPayPeriod, payRun);
            }

            return CalculatePercentageAmountWithCatchup(totalAmountFromThisPay, totalAmountFromPreviousPays, percentage,
                exclusionsPerPayPeriod, numberOfPreviousPaysThisMonth, payRun, employeePayrollDetails, payrollCategory, payrollHistories);
        }

        /// <summary>
        /// Deducts exclusions for every period in the run and floors the result at 0. For example,
        /// 3000 with 450 excluded over 2 periods at 10% gives (3000 − 900) × 0.1 = 210.
        /// </summary>
        private static decimal CalculatePercentageAmount(decimal totalThisPay, decimal percentage,
            decimal exclusionsPerPayPeriod, IPayRun payRun)
        {
            var numberOfPayPeriods = payRun.StandardPayPeriod + payRun.LeaveInAdvancePeriod;

            return Math.Max(
                CalculatePercentageAmount(totalThisPay, percentage, numberOfPayPeriods, exclusionsPerPayPeriod),
                0);
        }

        /// <summary>
        /// The raw formula, which can be negative when exclusions are larger than the total; only
        /// the callers apply a floor.
        /// </summary>
        private static decimal CalculatePercentageAmount(decimal totalAmount, decimal percentage, decimal numberOfPayPeriods,
            decimal exclusionsPerPayPeriod)
        {
            var totalExclusions = exclusionsPerPayPeriod * numberOfPayPeriods;

            return ((totalAmount - totalExclusions) * percentage) / 100;
        }

        /// <summary>
        /// Recalculates the whole month as though it were charged at once. The totals and period
        /// counts cover earlier pays as well as this run. For example, 2000 earlier plus 1500 now,
        /// over 1 earlier and 1 current period with 450 excluded each at 10%, gives 260, or 210 if
        /// 50 was already placed.
        /// </summary>
        private static decimal CalculatePercentageAmountWithCatchup(decimal totalThisPay, decimal totalFromPreviousPay,
            decimal percentage, decimal exclusionsPerPayPeriod, decimal numberOfPreviousPayPeriodsThisMonth, IPayRun payRun,
            IEmployeePayrollDetailProjection employeePayrollDetails, IPayrollCategoryProjection payrollCategory, IDictionary<ulong,IEmployeePayrollCategoryRegistersProjection> payrollHistories)
        {
            var total = totalThisPay + totalFromPreviousPay;

            var numberOfPayPeriods = payRun.StandardPayPeriod + payRun.LeaveInAdvancePeriod + numberOfPreviousPayPeriodsThisMonth;

            var calculatedAmount =
                CalculatePercentageAmount(total, percentage, numberOfPayPeriods, exclusionsPerPayPeriod);

            // This reads the history of the charging category itself, not of its associated
            // categories, so it is the amount already charged this month.
            var amountPlaced = GetExistingPayment(payrollHistories, employeePayrollDetails.Id, payrollCategory.Id, RangeType.Month, payRun.PaymentDate);

            // The floor stops a month that is over-placed from producing a refund here.
            return Math.Max(calculatedAmount - amountPlaced, 0);
        }
    }
}
