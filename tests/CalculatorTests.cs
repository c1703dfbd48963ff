/*
 * Checks each payroll calculator on its own against the shared Payroll data. One fact per
 * calculator checks the figure it works out from the hourly template. Four theories then run over
 * all six calculators to check the ways they refuse input. The theories reach each calculator
 * through Calculator, which builds it and returns its calculating method as a delegate, so a
 * failure while building can be told apart from a failure while calculating. Every test makes its
 * own Payroll, so a change to its pay run never reaches another test.
 */
using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    public class CalculatorTests
    {
        [Fact]
        public void Deduction_TakesItsPercentageOfTheWages()
        {
            var payroll = new Payroll();
            var deduction = new Deduction(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(57m, deduction.CalculateAmount(payroll.HourlyTemplate(), Payroll.SalarySacrifice));
        }

        [Fact]
        public void Entitlement_AccruesItsPercentageOfTheHours()
        {
            var payroll = new Payroll();
            var entitlement = new Entitlement(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(3.8m, entitlement.CalculateHours(payroll.HourlyTemplate(), Payroll.AnnualLeave));
        }

        [Fact]
        public void Expense_TakesItsPercentageOfTheWages()
        {
            var payroll = new Payroll();
            var expense = new Expense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(22.80m, expense.CalculateAmount(payroll.HourlyTemplate(), Payroll.WorkersCompensation));
        }

        [Fact]
        public void SuperannuationExpense_PaysTheGuaranteeRateOfTheDay()
        {
            var payroll = new Payroll();
            var superannuation = new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(136.80m, superannuation.CalculateAmount(payroll.HourlyTemplate(), Payroll.SuperGuarantee));
        }

        [Fact]
        public void SuperannuationDeductionBeforeTax_TakesItsPercentageOfTheWages()
        {
            var payroll = new Payroll();
            var superannuation = new SuperannuationDeductionBeforeTax(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(114m, superannuation.CalculateAmount(payroll.HourlyTemplate(), Payroll.SuperBeforeTax));
        }

        [Fact]
        public void SuperannuationDeductionAfterTax_TakesItsFixedAmountEachPay()
        {
            var payroll = new Payroll();
            payroll.PayRun.LeaveInAdvancePeriod = 1;
            var superannuation = new SuperannuationDeductionAfterTax(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories);

            Assert.Equal(100m, superannuation.CalculateAmount(payroll.HourlyTemplate(), Payroll.SuperAfterTax));
        }

        /// <summary>
        /// These names double as the switch cases in Calculator. nameof keeps them in step with the
        /// class names.
        /// </summary>
        public static TheoryData<string> Calculators => new TheoryData<string>
        {
            nameof(Deduction), nameof(Entitlement), nameof(Expense), nameof(SuperannuationExpense),
            nameof(SuperannuationDeductionBeforeTax), nameof(SuperannuationDeductionAfterTax)
        };

        /// <summary>
        /// Entitlement yields CalculateHours and the others yield CalculateAmount; all of them fit
        /// one delegate shape, from template and category id to decimal. Any name that is not
        /// matched falls to SuperannuationDeductionAfterTax.
        /// </summary>
        private static Func<IEmployeePaymentTemplate, int, decimal> Calculator(string name, Payroll payroll)
        {
            switch (name)
            {
                case nameof(Deduction): return new Deduction(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories).CalculateAmount;
                case nameof(Entitlement): return new Entitlement(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories).CalculateHours;
                case nameof(Expense): return new Expense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories).CalculateAmount;
                case nameof(SuperannuationExpense): return new SuperannuationExpense(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories).CalculateAmount;
                case nameof(SuperannuationDeductionBeforeTax): return new SuperannuationDeductionBeforeTax(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories).CalculateAmount;
                default: return new SuperannuationDeductionAfterTax(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories).CalculateAmount;
            }
        }

        [Theory]
        [MemberData(nameof(Calculators))]
        public void Calculators_RefuseAPayRunWithNoPays(string name)
        {
            var payroll = new Payroll();
            payroll.PayRun.StandardPayPeriod = 0;

            // Only Calculator is called, never the delegate it returns, so the ArgumentException
            // must come from the constructor. Assert.Throws matches the exact type, so a subclass
            // such as ArgumentNullException would fail the test.
            Assert.Throws<ArgumentException>(() => Calculator(name, payroll));
        }

        [Theory]
        [MemberData(nameof(Calculators))]
        public void Calculators_RefuseAMissingTemplate(string name)
        {
            // SalarySacrifice is passed to every calculator, including those of another category
            // type, so for each of them the null-template check must fire before anything about
            // the category. Assert.Throws<Exception> matches only Exception itself, not a subclass
            // such as HuxleyApplicationException.
            var ex = Assert.Throws<Exception>(() => Calculator(name, new Payroll())(null, Payroll.SalarySacrifice));

            Assert.Contains("employeePaymentTemplate cannot be null", ex.Message);
        }

        [Theory]
        [MemberData(nameof(Calculators))]
        public void Calculators_RefuseAnEmployeeNotInTheList(string name)
        {
            // 999 names an employee outside the Employees dictionary, and the template has no
            // lines.
            var template = new EmployeePaymentTemplate { EmployeeId = 999 };

            var ex = Assert.Throws<Exception>(() => Calculator(name, new Payroll())(template, Payroll.SalarySacrifice));

            Assert.Contains("EmployeePayrollDetailsId", ex.Message);
        }

        [Theory]
        [MemberData(nameof(Calculators))]
        public void Calculators_RefuseACategoryNotInTheList(string name)
        {
            var payroll = new Payroll();

            // The template is valid and only the category id 999 is unknown, so the category
            // lookup is the only step that can fail.
            var ex = Assert.Throws<Exception>(() => Calculator(name, payroll)(payroll.HourlyTemplate(), 999));

            Assert.Contains("payroll category could not be found", ex.Message);
        }
    }
}
