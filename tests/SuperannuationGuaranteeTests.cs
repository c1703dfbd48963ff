/*
 * Runs SuperannuationExpense for the fixture's hourly employee in the cases where the guarantee
 * drops to zero or is limited: age together with hours, a missing associated list, a monthly wage
 * threshold and a yearly cap, the last two depending on the payment date. Each test changes the
 * fixture before it builds the expense.
 */
using System;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    public class SuperannuationGuaranteeTests
    {
        [Fact]
        public void UnderEighteenWorkingThirtyHoursOrLess_GetsNone()
        {
            var payroll = new Payroll();
            // This birth date makes the employee 17 on the pay run's payment date, and the
            // template below gives 30 hours, or 900 of wages.
            payroll.Hourly.DateOfBirth = new DateTime(2009, 6, 1);
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(0m, superannuation.CalculateAmount(payroll.HourlyTemplate(30m), Payroll.SuperGuarantee));
        }

        [Fact]
        public void UnderEighteenOnACategoryWithNoAssociatedList_GetsNothingWithoutFailing()
        {
            var payroll = new Payroll();
            payroll.Hourly.DateOfBirth = new DateTime(2009, 6, 1);
            // Category returns the stored object, so setting its list to null here is what the
            // expense sees.
            payroll.Category(Payroll.SuperGuarantee).AssociatedCalculationPayrollCategoryIds = null;
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(0m, superannuation.CalculateAmount(payroll.HourlyTemplate(30m), Payroll.SuperGuarantee));
        }

        // 300 of wages this month, under a monthly threshold of 450 that applies until 1 July 2022.
        [Theory]
        [InlineData("2022-06-30", 0)]
        [InlineData("2022-07-01", 31.50)]
        public void Threshold_AppliesOnlyBeforeJuly2022(string paymentDate, double expected)
        {
            var payroll = new Payroll();
            payroll.PayRun.PaymentDate = DateTime.Parse(paymentDate);
            payroll.Category(Payroll.SuperGuarantee).Threshold = 450m;
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            // Ten hours at 30 give the 300; where it counts, 31.50 is 10.5% of it.
            Assert.Equal((decimal)expected, superannuation.CalculateAmount(payroll.HourlyTemplate(10m), Payroll.SuperGuarantee));
        }

        // 249,500 of wages so far this year leaves 500 under the yearly cap of 250,000.
        [Theory]
        [InlineData("2026-12-10", 60)]
        [InlineData("2026-06-30", 136.80)]
        public void AnnualCap_LimitsTheContributionFromJuly2026(string paymentDate, double expected)
        {
            var payroll = new Payroll();
            payroll.PayRun.PaymentDate = DateTime.Parse(paymentDate);
            // Month 0 holds the 249,500 of base hourly wages earned earlier in the year.
            payroll.AddHistory(Payroll.BaseHourly, 0, 249500m);
            // Built with the trailing true, which the other tests leave out. At the default 38
            // hours the week's wages are 1,140: 136.80 is 12% of all of it, and 60 is 12% of the
            // 500 left under the cap.
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories, true);

            Assert.Equal((decimal)expected, superannuation.CalculateAmount(payroll.HourlyTemplate(), Payroll.SuperGuarantee));
        }
    }
}
