using VALNEVIK.Huxley.API.Entities.PayrollAU;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    /// <summary>
    /// The shared rules of PayrollCategory, through the calculators that use them.
    /// </summary>
    public class PayrollCategoryTests
    {
        // The pay run is paid on 10 December 2026 and covers two pays; months count from July as 0.
        [Theory]
        [InlineData(0, 50, 0, 0, 100)]          // per pay period, times the pays
        [InlineData(3, 2, 0, 0, 152)]           // per hour, times 38 hours and the pays
        [InlineData(1, 1200, 5, 1000, 200)]     // per month, less what December already paid
        [InlineData(1, 1200, 5, 1300, 0)]       // per month, nothing once December paid it all
        [InlineData(4, 3000, 3, 2900, 100)]     // per quarter, less what October already paid
        [InlineData(2, 10000, 0, 9950, 50)]     // per year, less what July already paid
        public void FixedAmount_IsPaidPerPeriodAndCappedByHistory(int period, double amount, int paidMonth, double paidBefore, double expected)
        {
            var payroll = new Payroll();
            payroll.PayRun.LeaveInAdvancePeriod = 1;
            var category = payroll.Category(Payroll.SuperGuarantee);
            category.CalculationBasis = 2;
            category.ContributionBasis = null;
            category.CalculationBasisPeriod = period;
            category.CalculationBasisAmount = (decimal)amount;
            payroll.AddHistory(Payroll.SuperGuarantee, paidMonth, (decimal)paidBefore);
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal((decimal)expected, superannuation.CalculateAmount(payroll.HourlyTemplate(), Payroll.SuperGuarantee));
        }

        [Fact]
        public void HourlyLimit_CountsEveryPayInTheRun()
        {
            // 2 an hour for 38 hours over two pays is 152, and a limit of 2 an hour allows all of it.
            var payroll = new Payroll();
            payroll.PayRun.LeaveInAdvancePeriod = 1;
            var category = payroll.Category(Payroll.SuperGuarantee);
            category.CalculationBasis = 2;
            category.ContributionBasis = null;
            category.CalculationBasisPeriod = 3;
            category.CalculationBasisAmount = 2m;
            category.LimitType = 2;
            category.LimitBasisPeriod = 3;
            category.LimitAmount = 2m;
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(152m, superannuation.CalculateAmount(payroll.HourlyTemplate(), Payroll.SuperGuarantee));
        }

        [Theory]
        [InlineData(0, 57)]         // user entered: no limit
        [InlineData(1, 45.60)]      // 4% of the base wage
        [InlineData(2, 20)]         // 100 a month, less the 80 already deducted
        [InlineData(null, 0)]       // no limit type: a limit of 0
        public void Limit_CapsTheAmount(int? limitType, double expected)
        {
            var payroll = new Payroll();
            var category = payroll.Category(Payroll.SalarySacrifice);
            category.LimitType = limitType;
            category.LimitPercentage = 4m;
            category.AssociatedLimitPayrollCategoryIds = new[] { Payroll.BaseHourly };
            category.LimitAmount = 100m;
            category.LimitBasisPeriod = 1;
            payroll.AddHistory(Payroll.SalarySacrifice, 5, 80m);
            var deduction = new Deduction(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal((decimal)expected, deduction.CalculateAmount(payroll.HourlyTemplate(), Payroll.SalarySacrifice));
        }

        // The month's threshold is 450 and 100 of wages were paid earlier this month, of which 1
        // of expense was already placed.
        [Theory]
        [InlineData(10, 0)]         // 300 this pay: 400 for the month stays below the threshold
        [InlineData(12, 8.20)]      // 360 this pay: 2% of the month's 460, less the 1 placed
        public void Threshold_HoldsBackUntilReachedThenCatchesUpTheMonth(double hours, double expected)
        {
            var payroll = new Payroll();
            payroll.Category(Payroll.WorkersCompensation).Threshold = 450m;
            payroll.AddHistory(Payroll.BaseHourly, 5, 100m);
            payroll.AddHistory(Payroll.WorkersCompensation, 5, 1m);
            var expense = new Expense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal((decimal)expected, expense.CalculateAmount(payroll.HourlyTemplate((decimal)hours), Payroll.WorkersCompensation));
        }
    }
}
