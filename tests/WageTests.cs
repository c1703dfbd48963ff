/*
 * Checks the wage calculators on the Payroll fixture. HourlyWage prices a line and moves its hours
 * and amount off the base hourly line, HourlyWageLineCalculation finds a rate from salary or from
 * a fixed rate, and SalaryWage takes an edited wage line off the salary line.
 */
using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Extensions;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    public class WageTests
    {
        [Fact]
        public void HourlyWage_PricesTheLineAndMovesTheBaseAmountAndHours()
        {
            var payroll = new Payroll();
            // LeaveTaken already has AutoAdjustBase set in the fixture; here it is also paid at
            // time and a half.
            payroll.Category(Payroll.LeaveTaken).PayRateMultiplier = 1.5m;
            var template = payroll.HourlyTemplate();
            var leaveLine = (IEmployeePaymentTemplateHourlyWagesLine)template.GetEmployeePaymentTemplateFinancialLine(Payroll.LeaveTaken);
            leaveLine.Hours = 8m;
            var wage = new HourlyWage(payroll.Settings, payroll.Employees, payroll.Categories);

            // 8 hours at 30 times 1.5 is 360.
            Assert.Equal(360m, wage.CalculateAmount(template, leaveLine));
            wage.CalculateBaseAmount(template, leaveLine);
            wage.CalculateBaseHours(template, leaveLine);

            var baseLine = (IEmployeePaymentTemplateHourlyWagesLine)template.GetEmployeePaymentTemplateFinancialLine(Payroll.BaseHourly);
            // The base line loses the 360 and the 8 hours: 1,140 − 360 = 780 and 38 − 8 = 30.
            Assert.Equal(780m, baseLine.Amount.Value);
            Assert.Equal(30m, baseLine.Hours);
        }

        [Fact]
        public void HourlyWageLineCalculation_RatesFromSalaryOrFixedRate()
        {
            var payroll = new Payroll();
            var overtime = payroll.Category(Payroll.LeaveTaken);
            // The multiplier applies to the salary-derived rate: 39.4737 × 1.5 = 59.2105, which
            // shows to two places as 59.21.
            overtime.PayRateMultiplier = 1.5m;

            // 78,000 over 52 weeks of 38 hours is 39.47 an hour.
            Assert.Equal(59.21m, Math.Round(new HourlyWageLineCalculation(overtime, payroll.Salaried).CalculateRate(), 2));

            overtime.PayRate = HourlyWagesPayRate.FixedHourlyRate;
            overtime.FixedHourlyPayRate = 45m;
            // With a fixed rate, the 45 comes back as set, without the 1.5 multiplier.
            Assert.Equal(45m, new HourlyWageLineCalculation(overtime, payroll.Salaried).CalculateRate());
        }

        [Fact]
        public void SalaryWage_TakesEachEditOffTheSalaryLineButPaysNoLessThanZero()
        {
            var payroll = new Payroll();
            var template = payroll.SalariedTemplate();
            var leaveLine = (IEmployeePaymentTemplateHourlyWagesLine)template.GetEmployeePaymentTemplateFinancialLine(Payroll.LeaveTaken);
            var salaryLine = (IEmployeePaymentTemplateLine)template.GetEmployeePaymentTemplateFinancialLine(Payroll.BaseSalary);
            var wage = new SalaryWage(payroll.Settings, payroll.Employees);

            leaveLine.Amount.Value = 300m;
            wage.CalculateBaseAmount(template, leaveLine);
            // 1,500 less the 300 of leave.
            Assert.Equal(1200m, salaryLine.Amount.Value);

            leaveLine.Amount.Value = 1800m;
            wage.CalculateBaseAmount(template, leaveLine);
            Assert.Equal(0m, salaryLine.Amount.Value);
            // −300 is 1,500 less 1,800, so this call starts again from the full week's salary, not
            // from the 1,200 left by the first call. The overrun stays in AmendedAmount while the
            // paid Amount stops at 0.
            Assert.Equal(-300m, salaryLine.AmendedAmount);
        }
    }
}
