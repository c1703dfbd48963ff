/*
 * Builds a fresh weekly payroll for each test: two employees, ten categories, a pay run, settings,
 * an empty payment history and one weekly tax table. A test changes the pieces it needs through
 * the public properties, builds a template with HourlyTemplate or SalariedTemplate, and hands the
 * same collections to an engine class, either directly or through Dependency and Tax. Templates
 * and Tax read the fixture at the moment they are called, so a test must make its changes first.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.ARLive.PayrollEngine.TaxCalculation;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Projections;

// The tax-table lookup caches the last list it was handed, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    /// <summary>
    /// One small weekly payroll as a caller hands it to the engine: an hourly employee on 30 an
    /// hour, a salaried one on 78,000 a year, and a category of each kind. Tests change what they
    /// need before they use it.
    /// </summary>
    internal class Payroll
    {
        /// <summary>
        /// Category ids. Each one matches exactly one entry the constructor puts in Categories, and
        /// templates and histories refer to categories only by these numbers.
        /// </summary>
        public const int BaseSalary = 1;
        public const int BaseHourly = 2;
        public const int LeaveTaken = 3;
        public const int SalarySacrifice = 4;
        public const int SuperGuarantee = 5;
        public const int Payg = 6;
        public const int AnnualLeave = 7;
        public const int WorkersCompensation = 8;
        public const int SuperBeforeTax = 9;
        public const int SuperAfterTax = 10;
        /// <summary>
        /// These employee ids key Employees and set EmployeeId on templates. They differ from the
        /// projections' own Ids, 100 and 200, and AddHistory uses 100. HourlyEmployeeId shares the
        /// value 10 with SuperAfterTax but keys a different dictionary.
        /// </summary>
        public const int HourlyEmployeeId = 10;
        public const int SalariedEmployeeId = 20;
        /// <summary>
        /// The wage categories that the percentage-based categories draw on; PAYG's list adds
        /// SalarySacrifice to these.
        /// </summary>
        public static readonly int[] OrdinaryPay = { BaseSalary, BaseHourly, LeaveTaken };

        public Payroll()
        {
            // Auto-property initialisers run before this body, so Hourly and Salaried already
            // exist and the dictionary holds those same objects: a test that changes
            // payroll.Hourly changes what the engine reads.
            Employees = new Dictionary<int, IEmployeePayrollDetailProjection> { { HourlyEmployeeId, Hourly }, { SalariedEmployeeId, Salaried } };
            Categories = new Dictionary<int, IPayrollCategoryProjection>();
            foreach (var category in new[]
            {
                new PayrollCategoryProjection { Id = BaseSalary, Type = PayrollCategoryType.Wage, WageType = WagePayrollCategoryType.SalaryWage },
                new PayrollCategoryProjection { Id = BaseHourly, Type = PayrollCategoryType.Wage, WageType = WagePayrollCategoryType.HourlyWage, PayRateMultiplier = 1m },
                new PayrollCategoryProjection { Id = LeaveTaken, Type = PayrollCategoryType.Wage, WageType = WagePayrollCategoryType.HourlyWage, PayRateMultiplier = 1m, AutoAdjustBase = true },
                new PayrollCategoryProjection { Id = SalarySacrifice, Type = PayrollCategoryType.Deduction, CalculationBasis = 1, CalculationBasisPercentage = 5m, LimitType = 0, AssociatedCalculationPayrollCategoryIds = OrdinaryPay },
                new PayrollCategoryProjection { Id = SuperGuarantee, Type = PayrollCategoryType.SuperannuationExpense, CalculationBasis = 3, ContributionBasis = 3, AssociatedCalculationPayrollCategoryIds = OrdinaryPay },
                new PayrollCategoryProjection { Id = Payg, Type = PayrollCategoryType.Tax, AssociatedCalculationPayrollCategoryIds = new[] { BaseSalary, BaseHourly, LeaveTaken, SalarySacrifice } },
                new PayrollCategoryProjection { Id = AnnualLeave, Type = PayrollCategoryType.Entitlement, CalculationBasis = 1, CalculationBasisPercentage = 10m, AssociatedCalculationPayrollCategoryIds = OrdinaryPay },
                new PayrollCategoryProjection { Id = WorkersCompensation, Type = PayrollCategoryType.Expense, CalculationBasis = 0, CalculationBasisPercentage = 2m, LimitType = 0, AssociatedCalculationPayrollCategoryIds = OrdinaryPay },
                new PayrollCategoryProjection { Id = SuperBeforeTax, Type = PayrollCategoryType.SuperannuationDeductionBeforeTax, CalculationBasis = 1, CalculationBasisPercentage = 10m, LimitType = 0, AssociatedCalculationPayrollCategoryIds = OrdinaryPay },
                new PayrollCategoryProjection { Id = SuperAfterTax, Type = PayrollCategoryType.SuperannuationDeductionAfterTax, CalculationBasis = 2, CalculationBasisAmount = 50m, CalculationBasisPeriod = 0, LimitType = 0 }
            })
            {
                // Keyed by each category's own Id. Add throws on a repeated key, so a test that
                // adds a category needs an id outside 1 to 10.
                Categories.Add(category.Id, category);
            }
        }

        /// <summary>
        /// Weekly, with one standard pay period. Tests reset PaymentDate, PaymentFrequency or
        /// StandardPayPeriod on this single instance.
        /// </summary>
        public PayRun PayRun { get; } = new PayRun { PaymentDate = new DateTime(2026, 12, 10), PaymentFrequency = EmployeePaymentFrequency.Weekly, StandardPayPeriod = 1 };

        public PayrollSettingsProjection Settings { get; } = new PayrollSettingsProjection { DefaultSalaryWagesPayrollCategoryId = BaseSalary, DefaultHourlyWagesPayrollCategoryId = BaseHourly };

        /// <summary>
        /// 38 hours at 30 is 1,140 a week; TaxTableId 1 matches the only table that TaxTables
        /// starts with.
        /// </summary>
        public EmployeePayrollDetailProjection Hourly { get; } = new EmployeePayrollDetailProjection
        {
            Id = 100, PayBasis = EmployeePayBasis.Hourly, PayFrequency = FrequencyOfPay.Weekly, HourlyRate = 30m, WeeklyPayPeriodHours = 38m, TaxTableId = 1
        };

        /// <summary>
        /// 78,000 over 52 weeks is the 1,500 that SalariedTemplate puts on the salary line.
        /// </summary>
        public EmployeePayrollDetailProjection Salaried { get; } = new EmployeePayrollDetailProjection
        {
            Id = 200, PayBasis = EmployeePayBasis.Salaried, PayFrequency = FrequencyOfPay.Weekly, AnnualSalary = 78000m, WeeklyPayPeriodHours = 38m, TaxTableId = 1
        };

        public Dictionary<int, IEmployeePayrollDetailProjection> Employees { get; }

        public Dictionary<int, IPayrollCategoryProjection> Categories { get; }

        public Dictionary<ulong, IEmployeePayrollCategoryRegistersProjection> Histories { get; } = new Dictionary<ulong, IEmployeePayrollCategoryRegistersProjection>();

        /// <summary>
        /// A list, so tests can append tables under new ids and point an employee's TaxTableId at
        /// them.
        /// </summary>
        public List<ITaxTableProjection> TaxTables { get; } = new List<ITaxTableProjection> { WeeklyTable(1, "Tax Free Threshold") };

        public PayrollCategoryProjection Category(int id)
        {
            // Every category the constructor adds is a PayrollCategoryProjection, so the cast
            // holds for them; an id missing from the dictionary throws KeyNotFoundException.
            return (PayrollCategoryProjection)Categories[id];
        }

        /// <summary>
        /// Records what the hourly employee was paid under a category in a month of the financial
        /// year (July is 0).
        /// </summary>
        public void AddHistory(int payrollCategoryId, int month, decimal amount)
        {
            // The key pairs the hourly projection's Id, 100, with the category, so every history
            // added here belongs to the hourly employee.
            var key = PayrollUtility.CreateEmployeePaymentHistoryKey(Hourly.Id, payrollCategoryId);
            // The first amount for a category creates its register set; later amounts add
            // registers to it, even for a month already recorded.
            if (!Histories.TryGetValue(key, out var history))
            {
                Histories[key] = history = new EmployeePayrollCategoryRegistersProjection { EmployeePayrollDetailsId = Hourly.Id, PayrollCategoryId = payrollCategoryId };
            }
            history.Registers.Add(new PayrollCategoryRegister { Month = month, Amount = amount });
        }

        /// <summary>
        /// Hours and amount go into both the original and the amended fields, so the line starts
        /// unedited; the amount is taken as given, not worked out from the hours.
        /// </summary>
        public static EmployeePaymentTemplateHourlyWagesLine HourlyLine(int payrollCategoryId, decimal hours, decimal amount)
        {
            // Amount = { Value = amount } sets Value on the line's existing Amount object rather
            // than assigning a new one.
            return new EmployeePaymentTemplateHourlyWagesLine
            {
                HourlyWagesPayrollCategoryId = payrollCategoryId, Hours = hours, AmendedHours = hours, Amount = { Value = amount }, AmendedAmount = amount
            };
        }

        /// <summary>
        /// The hourly employee's template: base hours at 30 an hour, a leave line, and a line at 0
        /// for every category the engine works out.
        /// </summary>
        public EmployeePaymentTemplate HourlyTemplate(decimal baseHours = 38m)
        {
            var template = new EmployeePaymentTemplate { EmployeeId = HourlyEmployeeId };
            // Priced here from the rate at call time: 38 hours give 1,140, 30 give 900 and 10 give
            // 300.
            template.Lines.Add(HourlyLine(BaseHourly, baseHours, baseHours * Hourly.HourlyRate));
            AddLeaveAndWorkedOutLines(template);
            return template;
        }

        /// <summary>
        /// The salaried employee's template: a week's salary of 1,500, a leave line, and a line at
        /// 0 for every category the engine works out.
        /// </summary>
        public EmployeePaymentTemplate SalariedTemplate()
        {
            var template = new EmployeePaymentTemplate { EmployeeId = SalariedEmployeeId };
            // A literal, so changing AnnualSalary does not move it.
            template.Lines.Add(new EmployeePaymentTemplateLine { PayrollCategoryId = BaseSalary, Amount = { Value = 1500m }, AmendedAmount = 1500m });
            AddLeaveAndWorkedOutLines(template);
            return template;
        }

        /// <summary>
        /// Both templates end the same way: a leave line at 0 hours and 0 amount, then one bare
        /// line for each remaining category for the engine to fill. Tests reach these lines by
        /// category id through GetEmployeePaymentTemplateFinancialLine.
        /// </summary>
        private static void AddLeaveAndWorkedOutLines(EmployeePaymentTemplate template)
        {
            template.Lines.Add(HourlyLine(LeaveTaken, 0m, 0m));
            template.Lines.Add(new EmployeePaymentTemplateDeductionLine { DeductionPayrollCategoryId = SalarySacrifice });
            template.Lines.Add(new EmployeePaymentTemplateSuperannuationExpenseLine { SuperannuationExpensePayrollCategoryId = SuperGuarantee });
            template.Lines.Add(new EmployeePaymentTemplateTaxLine { TaxPayrollCategoryId = Payg });
            template.Lines.Add(new EmployeePaymentTemplateEntitlementLine { EntitlementPayrollCategoryId = AnnualLeave });
            template.Lines.Add(new EmployeePaymentTemplateExpenseLine { ExpensePayrollCategoryId = WorkersCompensation });
            template.Lines.Add(new EmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine { SuperannuationDeductionBeforeTaxPayrollCategoryId = SuperBeforeTax });
            template.Lines.Add(new EmployeePaymentTemplateSuperannuationDeductionAfterTaxLine { SuperannuationDeductionAfterTaxPayrollCategoryId = SuperAfterTax });
        }

        public static decimal Amount(IEmployeePaymentTemplate template, int payrollCategoryId)
        {
            // Reads the line's current Value, so it reflects whatever an engine call has already
            // written.
            return template.GetEmployeePaymentTemplateFinancialLine(payrollCategoryId).Amount.Value;
        }

        public Dependency Dependency(bool isSuperContributionsCapEnabled = false)
        {
            // The cap flag is off unless a test asks for it; the fixture's collections are passed
            // as they stand.
            return new Dependency(PayRun, TaxTables, Settings, Employees, Categories, Histories, isSuperContributionsCapEnabled);
        }

        /// <summary>
        /// Tax on the PAYG category for an employee, with the employee's table looked up as the
        /// engine's visitor does.
        /// </summary>
        public Tax Tax(IEmployeePaymentTemplate template, IEmployeePayrollDetailProjection employee)
        {
            // The associated ids are read from PAYG at call time, so a test that replaces them
            // first, as the final-pay test does, is taxed on the new list.
            return new Tax(PayRun, Categories, Histories, Category(Payg).AssociatedCalculationPayrollCategoryIds,
                TaxTables.GetTaxTableById(employee.TaxTableId), employee, template);
        }

        /// <summary>
        /// A tax table from its lines, each given as upper earnings bound, rate and fixed amount.
        /// </summary>
        public static TaxTableProjection Table(int id, string description, params decimal[] lines)
        {
            var taxTable = new TaxTableProjection { Id = id, Description = description };
            // Lines come in threes of upper bound, rate and fixed amount, so the count must be a
            // multiple of three. A single triple with decimal.MaxValue as its bound gives one flat
            // rate.
            for (var i = 0; i < lines.Length; i += 3)
            {
                taxTable.Lines.Add(new TaxTableLine { UpperEarningsBound = lines[i], TaxRate = lines[i + 1], TaxAmount = lines[i + 2] });
            }
            return taxTable;
        }

        /// <summary>
        /// Part of the weekly scale with the tax-free threshold.
        /// </summary>
        public static TaxTableProjection WeeklyTable(int id, string description)
        {
            // Bounds rise in order, and decimal.MaxValue on the last line covers all earnings
            // above 3,653; under 361 both rate and amount are 0. For example, 1,083.99 falls in
            // the line up to 1,282.
            return Table(id, description, 361m, 0m, 0m, 1282m, 0.3227m, 180.0385m, 2596m, 0.32m, 176.5769m,
                3653m, 0.39m, 358.3077m, decimal.MaxValue, 0.47m, 650.6154m);
        }
    }
}
