/*
 * Drives the dependency engine end to end on the Payroll data. Some tests change one leave line
 * and let Dependency recalculate the lines that depend on it. Others run operations through
 * EmployeePaymentTemplateVisitor over a context tree. The dependent figures expected here are the
 * same as those the single-calculator tests expect, so moving pay from the base line to the leave
 * line leaves unchanged every line that reads ordinary pay.
 */
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Operation;
using VALNEVIK.ARLive.PayrollEngine.Visitor;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Operations;
using VALNEVIK.Huxley.Utilities.Core;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    public class DependencyTests
    {
        [Fact]
        public void RecalculateAmount_ReachesDependentLinesAndMovesTheBaseWage()
        {
            var payroll = new Payroll();
            var template = payroll.HourlyTemplate();
            var leaveLine = template.GetEmployeePaymentTemplateFinancialLine(Payroll.LeaveTaken);
            leaveLine.Amount.Value = 300m;

            var result = payroll.Dependency().RecalculateAmount(new Tree<IBusinessOperation>(), template, leaveLine);

            // 840 + 300 = 1140: the base gives up exactly what the leave line takes, so deduction,
            // tax and super still see the same ordinary pay.
            Assert.Equal(840m, Payroll.Amount(result, Payroll.BaseHourly));
            Assert.Equal(57m, Payroll.Amount(result, Payroll.SalarySacrifice));
            Assert.Equal(170m, Payroll.Amount(result, Payroll.Payg));
            Assert.Equal(136.80m, Payroll.Amount(result, Payroll.SuperGuarantee));
            Assert.Equal(22.80m, Payroll.Amount(result, Payroll.WorkersCompensation));
            Assert.Equal(114m, Payroll.Amount(result, Payroll.SuperBeforeTax));
        }

        [Fact]
        public void RecalculateHours_PricesTheLineAndMovesBaseAndEntitlementHours()
        {
            var payroll = new Payroll();
            var template = payroll.HourlyTemplate();
            var leaveLine = (IEmployeePaymentTemplateHourlyWagesLine)template.GetEmployeePaymentTemplateFinancialLine(Payroll.LeaveTaken);
            leaveLine.Hours = 8m;

            var result = payroll.Dependency().RecalculateHours(new Tree<IBusinessOperation>(), template, leaveLine);

            var baseLine = (IEmployeePaymentTemplateHourlyWagesLine)result.GetEmployeePaymentTemplateFinancialLine(Payroll.BaseHourly);
            // 240 for 8 hours is a rate of 30. The base's 30 hours at that rate give 900, and 30 +
            // 8 = 38 hours in all. Because total ordinary hours are unchanged, the single
            // entitlement line keeps the calculator test's 3.8 hours.
            Assert.Equal(240m, leaveLine.Amount.Value);
            Assert.Equal(30m, baseLine.Hours);
            Assert.Equal(900m, baseLine.Amount.Value);
            Assert.Equal(3.8m, Assert.Single(result.Lines.OfType<IEmployeePaymentTemplateEntitlementLine>()).Hours);
        }

        [Fact]
        public void Visitor_RunsTaxAfterTheDeductionsItReads()
        {
            var payroll = new Payroll();
            var template = payroll.HourlyTemplate();
            var context = new Tree<IBusinessOperation>();
            // Tax is added to the tree before the deduction it reads, so the asserts pass only if
            // the visitor orders the work itself. The visitor writes into the template in place,
            // which is why the template is checked directly.
            context.AddChild(new TaxPayrollDependencyOperation(payroll.PayRun, payroll.TaxTables, payroll.Employees, payroll.Categories, payroll.Histories, Payroll.Payg));
            context.AddChild(new DeductionDependencyOperation(payroll.PayRun, payroll.Settings, payroll.Employees, payroll.Categories, payroll.Histories, Payroll.SalarySacrifice));

            context.Map(new EmployeePaymentTemplateVisitor(template));

            Assert.Equal(57m, Payroll.Amount(template, Payroll.SalarySacrifice));
            Assert.Equal(170m, Payroll.Amount(template, Payroll.Payg));
        }

        [Fact]
        public void Visitor_LeavesUserEnteredLinesAsEntered()
        {
            var payroll = new Payroll();
            // 0 is UserEntered's position in DeductionCalculationBasisType, so the deduction
            // becomes user-entered and its 42 must survive.
            payroll.Category(Payroll.SalarySacrifice).CalculationBasis = 0;
            var template = payroll.HourlyTemplate();
            template.GetEmployeePaymentTemplateFinancialLine(Payroll.SalarySacrifice).Amount.Value = 42m;
            var leaveLine = template.GetEmployeePaymentTemplateFinancialLine(Payroll.LeaveTaken);
            leaveLine.Amount.Value = 300m;

            var result = payroll.Dependency().RecalculateAmount(new Tree<IBusinessOperation>(), template, leaveLine);

            // Tax moves from 170 to 175 as the deduction drops from 57 to 42, so PAYG reads the
            // entered amount.
            Assert.Equal(42m, Payroll.Amount(result, Payroll.SalarySacrifice));
            Assert.Equal(175m, Payroll.Amount(result, Payroll.Payg));
        }
    }
}
