/*
 * Runs the Tax calculation on the Payroll fixture for each way a table is applied: the regular
 * weekly scale, a flat rounded-down table, a withholding variation, monthly pay, a working holiday
 * maker's year-to-date brackets and a final pay with unused leave. Most tests add a table, point
 * the employee's TaxTableId at it and compare the whole-dollar result.
 */
using System;
using VALNEVIK.ARLive.PayrollEngine.TaxCalculation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Projections;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    public class TaxTests
    {
        [Fact]
        public void RegularScale_TaxesTheWagesLessDeductions()
        {
            var payroll = new Payroll();
            var template = payroll.HourlyTemplate();
            // Salary sacrifice is on PAYG's associated list, so these 57 come off the 1,140 of
            // base wages; on the line up to 1,282 the result is 169.77, which rounds to 170.
            template.GetEmployeePaymentTemplateFinancialLine(Payroll.SalarySacrifice).Amount.Value = 57m;

            // 1,083 a week is taxed at 0.3227 less 180.0385 on 1,083.99.
            Assert.Equal(170m, payroll.Tax(template, payroll.Hourly).CalculateAmount());
        }

        [Fact]
        public void Tax_RefusesAMissingEmployeeOrAPayRunWithNoPays()
        {
            var payroll = new Payroll();
            // A null employee is refused as soon as Tax is constructed.
            Assert.Throws<ArgumentNullException>(() => new Tax(payroll.PayRun, payroll.Categories, payroll.Histories,
                Payroll.OrdinaryPay, payroll.TaxTables[0], null, payroll.HourlyTemplate()));

            // A standard pay period of 0 makes construction throw ArgumentException instead.
            payroll.PayRun.StandardPayPeriod = 0;
            Assert.Throws<ArgumentException>(() => payroll.Tax(payroll.HourlyTemplate(), payroll.Hourly));
        }

        [Fact]
        public void FlatTable_TaxesWholeDollarsAndRoundsDownWhenItSaysSo()
        {
            var payroll = new Payroll();
            // One line with no upper bound, at 47% and no fixed amount.
            var table = Payroll.Table(2, "No Tax File Number Resident", decimal.MaxValue, 0.47m, 0m);
            table.FlatTaxTreatment = true;
            // With AlwaysRoundDown, the 493.50 is cut to 493.
            table.AlwaysRoundDown = true;
            payroll.TaxTables.Add(table);
            payroll.Hourly.TaxTableId = 2;

            // 1,050 at 47% is 493.50.
            Assert.Equal(493m, payroll.Tax(payroll.HourlyTemplate(35m), payroll.Hourly).CalculateAmount());
        }

        [Fact]
        public void WithholdingVariation_TaxesTheEmployeesOwnRate()
        {
            var payroll = new Payroll();
            payroll.TaxTables.Add(Payroll.Table(2, "Withholding Variation", decimal.MaxValue, 0.47m, 0m));
            payroll.Hourly.TaxTableId = 2;
            // The employee's 20% replaces the table's 47%: 1,140 at 20% is 228, where the table's
            // rate would give 535.80.
            payroll.Hourly.WithholdingVariationRate = 20m;

            Assert.Equal(228m, payroll.Tax(payroll.HourlyTemplate(), payroll.Hourly).CalculateAmount());
        }

        [Fact]
        public void MonthlyPayEndingIn33Cents_GetsACentBeforeTheWeeklyConversion()
        {
            var payroll = new Payroll();
            // One line up to 2,000, at 30% less 165.50, so 1,000.99 gives 134.80 before rounding.
            payroll.TaxTables.Add(Payroll.Table(2, "Tax Free Threshold", 2000m, 0.30m, 165.50m));
            payroll.Salaried.TaxTableId = 2;
            payroll.Salaried.PayFrequency = FrequencyOfPay.Monthly;
            var template = payroll.SalariedTemplate();
            template.GetEmployeePaymentTemplateFinancialLine(Payroll.BaseSalary).Amount.Value = 4333.33m;

            // 4,333.34 is 1,000.99 a week, taxed 135, which is 585 a month.
            Assert.Equal(585m, payroll.Tax(template, payroll.Salaried).CalculateAmount());
        }

        [Theory]
        [InlineData(10000, 171)]    // first bracket: 15% of 1,140
        [InlineData(50000, 342)]    // second bracket: 30% of 1,140
        public void WorkingHolidayMaker_TakesTheRateOfTheYearToDateWages(double wagesThisYear, double expected)
        {
            var payroll = new Payroll();
            // The bounds apply to year-to-date earnings and carry no fixed amounts: 15% up to
            // 45,000, 30% up to 135,000 and 45% above that.
            payroll.TaxTables.Add(Payroll.Table(2, "Working Holiday Maker", 45000m, 0.15m, 0m, 135000m, 0.30m, 0m, decimal.MaxValue, 0.45m, 0m));
            payroll.Hourly.TaxTableId = 2;
            // The week's 1,140 is then taxed at the rate of the bracket that the year's wages fall
            // in.
            payroll.AddHistory(Payroll.BaseHourly, 0, (decimal)wagesThisYear);

            Assert.Equal((decimal)expected, payroll.Tax(payroll.HourlyTemplate(), payroll.Hourly).CalculateAmount());
        }

        // On a normal gross pay of 3,000, tax rises by 2 a week for 5 more and by 4 for 10 more.
        // The employee's "+ FS" table is swapped for the plain one on a final pay.
        [Theory]
        [InlineData(260, 83)]       // under 300: the fixed 32% is less than 2 x 52
        [InlineData(520, 208)]      // 300 or more: the marginal 4 x 52
        public void FinalPay_TaxesUnusedLeaveAtTheLowerOfMarginalAndFixedRate(double unusedLeave, double expected)
        {
            // Id 11 is clear of the fixture's ids 1 to 10, so Categories.Add meets no duplicate.
            const int unusedLeaveCategory = 11;
            var payroll = new Payroll();
            payroll.PayRun.PaymentFrequency = EmployeePaymentFrequency.FinalPay;
            payroll.Categories.Add(unusedLeaveCategory, new PayrollCategoryProjection { Id = unusedLeaveCategory, Description = "FP: Unused AL - ULT", Type = PayrollCategoryType.Wage });
            payroll.Category(Payroll.Payg).AssociatedCalculationPayrollCategoryIds = new[] { Payroll.BaseHourly, unusedLeaveCategory };
            // The expected values match table 1 instead: 3,000.99 at 39% less 358.3077 gives 812,
            // 3,005.99 gives 814 and 3,010.99 gives 816.
            payroll.TaxTables.Add(Payroll.Table(2, "Tax Free Threshold + FS", decimal.MaxValue, 0.9m, 0m));
            payroll.Hourly.TaxTableId = 2;
            // Zero base hours leave the unused leave as the only wage on the template.
            var template = payroll.HourlyTemplate(0m);
            template.FinalPayNormalGrossPay = 3000m;
            // The leave goes in as a line with no hours, priced only by its amount; 260 is 5 a
            // week over 52 weeks and 520 is 10. At 520 the fixed 32% would be 166.40, yet 208 is
            // expected: below 300 the smaller figure is taken, and from 300 the marginal one.
            template.Lines.Add(Payroll.HourlyLine(unusedLeaveCategory, 0m, (decimal)unusedLeave));

            Assert.Equal((decimal)expected, payroll.Tax(template, payroll.Hourly).CalculateAmount());
        }
    }
}
