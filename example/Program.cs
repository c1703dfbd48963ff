/*
 * Runs the payroll engine once on a hand-built weekly pay run to show how booking leave hours
 * changes an hourly employee's pay template. Main builds the pay run, the settings, two employees,
 * seven payroll categories and a weekly tax scale, and hands them all to one Dependency. It then
 * fills a template whose lines each name a category by id. The leave line is kept in a variable,
 * so the same object inside the template can have its hours set and then be passed to
 * RecalculateHours as the changed line. Print shows the template before the call and again after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Operations;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.Utilities.Core;

namespace VALNEVIK.ARLive.PayrollEngine.Example
{
    /// <summary>
    /// Plays the caller's part: builds one small weekly payroll, books annual leave on an hourly
    /// employee's pay template through Dependency.RecalculateHours, and prints the template before
    /// and after.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Category ids. Each one is both a key of the category dictionary and the id that a
        /// template line names, so a line and its category must share one of these values.
        /// </summary>
        private const int BaseSalary = 1;
        private const int BaseHourly = 2;
        private const int AnnualLeaveTaken = 3;
        private const int SalarySacrifice = 4;
        private const int SuperGuarantee = 5;
        private const int Payg = 6;
        private const int AnnualLeave = 7;
        /// <summary>
        /// This is the key of the employee dictionary, and the template's EmployeeId carries it. It
        /// is not the detail's own Id of 100.
        /// </summary>
        private const int HourlyEmployeeId = 10;

        public static void Main()
        {
            // StandardPayPeriod is kept at 1. The calculator tests expect a calculator built on a
            // pay run with 0 to throw ArgumentException.
            var payRun = new PayRun { PaymentDate = new DateTime(2026, 12, 10), PaymentFrequency = EmployeePaymentFrequency.Weekly, StandardPayPeriod = 1 };
            var payrollSettings = new PayrollSettingsProjection { DefaultSalaryWagesPayrollCategoryId = BaseSalary, DefaultHourlyWagesPayrollCategoryId = BaseHourly };
            var employees = new Dictionary<int, IEmployeePayrollDetailProjection>
            {
                { HourlyEmployeeId, new EmployeePayrollDetailProjection { Id = 100, PayBasis = EmployeePayBasis.Hourly, PayFrequency = FrequencyOfPay.Weekly, HourlyRate = 30m, WeeklyPayPeriodHours = 38m, TaxTableId = 1 } },
                { 20, new EmployeePayrollDetailProjection { Id = 200, PayBasis = EmployeePayBasis.Salaried, PayFrequency = FrequencyOfPay.Weekly, AnnualSalary = 78000m, WeeklyPayPeriodHours = 38m, TaxTableId = 1 } }
            };
            // These are the ordinary-pay wages that the deduction, super, tax and entitlement
            // categories read. PAYG also reads the salary sacrifice on top of them.
            var ordinaryPay = new[] { BaseSalary, BaseHourly, AnnualLeaveTaken };
            // Annual Leave Taken is the only category with AutoAdjustBase set. The dependency
            // tests expect its booked hours to come off the base hourly line. Salary sacrifice
            // takes 5% of ordinary pay, which is 57 on 1140. The entitlement's 7.6923% of 38 hours
            // comes to about 2.923.
            var payrollCategories = new IPayrollCategoryProjection[]
            {
                new PayrollCategoryProjection { Id = BaseSalary, Description = "Base Salary", Type = PayrollCategoryType.Wage, WageType = WagePayrollCategoryType.SalaryWage },
                new PayrollCategoryProjection { Id = BaseHourly, Description = "Base Hourly", Type = PayrollCategoryType.Wage, WageType = WagePayrollCategoryType.HourlyWage, PayRateMultiplier = 1m },
                new PayrollCategoryProjection { Id = AnnualLeaveTaken, Description = "Annual Leave Taken", Type = PayrollCategoryType.Wage, WageType = WagePayrollCategoryType.HourlyWage, PayRateMultiplier = 1m, AutoAdjustBase = true },
                new PayrollCategoryProjection { Id = SalarySacrifice, Description = "Salary Sacrifice", Type = PayrollCategoryType.Deduction, CalculationBasis = (int)DeductionCalculationBasisType.Percentage, CalculationBasisPercentage = 5m, LimitType = 0, AssociatedCalculationPayrollCategoryIds = ordinaryPay },
                new PayrollCategoryProjection { Id = SuperGuarantee, Description = "Superannuation Guarantee", Type = PayrollCategoryType.SuperannuationExpense, CalculationBasis = 3, ContributionBasis = 3, AssociatedCalculationPayrollCategoryIds = ordinaryPay },
                new PayrollCategoryProjection { Id = Payg, Description = "PAYG Withholding", Type = PayrollCategoryType.Tax, AssociatedCalculationPayrollCategoryIds = ordinaryPay.Append(SalarySacrifice).ToArray() },
                new PayrollCategoryProjection { Id = AnnualLeave, Description = "Annual Leave", Type = PayrollCategoryType.Entitlement, CalculationBasis = 1, CalculationBasisPercentage = 7.6923m, AssociatedCalculationPayrollCategoryIds = ordinaryPay }
            }.ToDictionary(c => c.Id);
            // No history registers are given, so there are no earlier pays to draw on. The single
            // tax scale has Id 1, matching both employees' TaxTableId.
            var dependency = new Dependency(payRun, new List<ITaxTableProjection> { WeeklyTaxTable() }, payrollSettings, employees, payrollCategories,
                new Dictionary<ulong, IEmployeePayrollCategoryRegistersProjection>());

            // The template as entered: 38 ordinary hours, no leave yet, and nothing worked out.
            var leaveLine = new EmployeePaymentTemplateHourlyWagesLine { HourlyWagesPayrollCategoryId = AnnualLeaveTaken };
            // The base line agrees with itself: 38 hours at the employee's 30 an hour with
            // multiplier 1 is 1140, entered as both the amount and the amended amount.
            IEmployeePaymentTemplate template = new EmployeePaymentTemplate
            {
                EmployeeId = HourlyEmployeeId,
                Lines =
                {
                    new EmployeePaymentTemplateHourlyWagesLine { HourlyWagesPayrollCategoryId = BaseHourly, Hours = 38m, AmendedHours = 38m, Amount = { Value = 1140m }, AmendedAmount = 1140m },
                    leaveLine,
                    new EmployeePaymentTemplateDeductionLine { DeductionPayrollCategoryId = SalarySacrifice },
                    new EmployeePaymentTemplateSuperannuationExpenseLine { SuperannuationExpensePayrollCategoryId = SuperGuarantee },
                    new EmployeePaymentTemplateTaxLine { TaxPayrollCategoryId = Payg },
                    new EmployeePaymentTemplateEntitlementLine { EntitlementPayrollCategoryId = AnnualLeave }
                }
            };
            Print("Pay template as entered", template, payrollCategories.Values);

            // The hours go on the line object already held by the template, before the call that
            // receives that same line as the one that changed.
            leaveLine.Hours = 8m;
            // The result replaces template, so the second print shows what RecalculateHours
            // returns. At 30 an hour, 8 hours price at 240. The matching dependency test expects
            // 30 hours and 900 left on the base.
            template = dependency.RecalculateHours(new Tree<IBusinessOperation>(), template, leaveLine);
            Print("After booking 8 hours of annual leave", template, payrollCategories.Values);
        }

        /// <summary>
        /// The weekly scale with the tax-free threshold: earnings below each bound are taxed at
        /// the rate less the fixed amount.
        /// </summary>
        private static ITaxTableProjection WeeklyTaxTable()
        {
            // Each row holds an upper bound, a rate and a fixed amount, with the bounds rising.
            // The last bound is decimal.MaxValue, so any higher earnings still find a row. Weekly
            // earnings of 1140 fall under the 1282 row: 0.3227 × 1140 − 180.0385 ≈ 187.84.
            var scale = new[,]
            {
                { 361m, 0m, 0m }, { 500m, 0.16m, 57.8462m }, { 625m, 0.26m, 107.8462m }, { 721m, 0.18m, 57.8462m },
                { 865m, 0.189m, 64.3365m }, { 1282m, 0.3227m, 180.0385m }, { 2596m, 0.32m, 176.5769m },
                { 3653m, 0.39m, 358.3077m }, { decimal.MaxValue, 0.47m, 650.6154m }
            };
            var taxTable = new TaxTableProjection { Id = 1, Description = "Tax Free Threshold" };
            // Rows are added in array order, which keeps the bounds rising. GetLength(0) is the
            // row count, 9.
            for (var i = 0; i < scale.GetLength(0); i++)
            {
                taxTable.Lines.Add(new TaxTableLine { UpperEarningsBound = scale[i, 0], TaxRate = scale[i, 1], TaxAmount = scale[i, 2] });
            }
            return taxTable;
        }

        /// <summary>
        /// Prints one row for each category that the template holds a line for, in the dictionary's
        /// enumeration order. Categories with no line are skipped.
        /// </summary>
        private static void Print(string title, IEmployeePaymentTemplate template, IEnumerable<IPayrollCategoryProjection> payrollCategories)
        {
            Console.WriteLine(title);
            Console.WriteLine($"  {"Line",-26}{"Hours",8}{"Amount",10}");
            foreach (var payrollCategory in payrollCategories)
            {
                var line = template.GetEmployeePaymentTemplateFinancialLine(payrollCategory.Id);
                // Entitlement lines are not financial lines, so the financial-line lookup never
                // finds them. They need this separate search by category id.
                var entitlementLine = template.Lines.OfType<IEmployeePaymentTemplateEntitlementLine>()
                    .FirstOrDefault(l => l.EntitlementPayrollCategoryId == payrollCategory.Id);
                if (line == null && entitlementLine == null)
                    continue;

                // Only hourly wage lines and entitlement lines carry hours. A null here, like the
                // null amount on an entitlement line, prints as blank padding. The 0.### format
                // keeps up to three decimals, so 2.923 prints in full.
                var hours = (line as IEmployeePaymentTemplateHourlyWagesLine)?.Hours ?? entitlementLine?.Hours;
                Console.WriteLine($"  {payrollCategory.Description,-26}{hours,8:0.###}{line?.Amount.Value,10:0.00}");
            }
            Console.WriteLine();
        }
    }
}
