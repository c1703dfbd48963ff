/*
 * Collects the payroll dependency operations it is given while mapping a tree of business
 * operations. When the walk ends, it re-runs them in a fixed order against one employee payment
 * template. Map swaps each payroll dependency operation in the mapped tree for a
 * NullPayrollDependencyOperation and keeps the original. Other operations pass through unchanged.
 * AfterFinishingVisit sorts the kept operations by type rank and dispatches each one at runtime to
 * the Recalculate overload for its concrete type. Each overload builds a calculator from the data
 * carried on the operation. It then either writes a new value onto one line or replaces the whole
 * template. Later operations read whatever template the earlier ones left behind.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Operation;
using VALNEVIK.ARLive.PayrollEngine.TaxCalculation;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Operations;
using VALNEVIK.Huxley.Utilities.Core;

namespace VALNEVIK.ARLive.PayrollEngine.Visitor
{
    public class EmployeePaymentTemplateVisitor : MapVisitor<IBusinessOperation, IBusinessOperation>
    {
        /// <summary>
        /// Map fills this during the visit and AfterFinishingVisit consumes it. Nothing clears it,
        /// so it builds up across every tree this instance visits.
        /// </summary>
        private readonly List<IPayrollDependencyOperation> _operations = new List<IPayrollDependencyOperation>();

        public EmployeePaymentTemplateVisitor(IEmployeePaymentTemplate employeePaymentTemplate)
        {
            EmployeePaymentTemplate = employeePaymentTemplate;
        }

        /// <summary>
        /// The base-amount and base-hours overloads reassign this to the template their calculator
        /// returns. After the visit, it holds the template as the last such operation left it.
        /// </summary>
        public IEmployeePaymentTemplate EmployeePaymentTemplate { get; set; }

        public override IBusinessOperation Map(IBusinessOperation input)
        {
            if (!(input is IPayrollDependencyOperation operation))
                return input;

            _operations.Add(operation);
            // The replacement node keeps the mapped tree's shape while the operation's work waits
            // until AfterFinishingVisit.
            return new NullPayrollDependencyOperation();
        }

        public override void AfterFinishingVisit(Tree<IBusinessOperation> root)
        {
            // Sorting first settles amounts that feed other amounts before they are read. For
            // example, deductions and pre-tax superannuation (ranks 5 and 6) are on the template
            // before the tax line (rank 7) is computed. List.Sort is not stable, so operations of
            // equal rank may run in any relative order.
            _operations.Sort(new PayrollDependencyOperationComparer());
            // The dynamic cast defers overload choice to runtime and picks the Recalculate whose
            // parameter best fits the operation's concrete type. A type with no specific overload
            // lands in the empty IPayrollDependencyOperation one.
            _operations.ForEach(l => Recalculate((dynamic)l));
        }

        /// <summary>
        /// Fallback for operation types without their own overload; it leaves the template
        /// untouched.
        /// </summary>
        private void Recalculate(IPayrollDependencyOperation operation)
        {
        }

        private void Recalculate(RoundAmountDependencyOperation operation)
        {
            var line = operation.EditedLine;
            if (line == null)
                return;

            // Works on the operation's EditedLine itself rather than a line looked up on the
            // template, and rounds it to two decimal places.
            line.Amount.Value = RoundingUtility.Round(line.Amount.Value, 2);
        }

        private void Recalculate(HourlyWageAmountDependencyOperation operation)
        {
            // This and the overloads below first find the template line for the operation's
            // category and do nothing when the template has none.
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            var wage = new HourlyWage(operation.PayrollSettings, employee, operation.PayrollCategories);
            // Sets just this line's amount. The base-amount and base-hours overloads instead
            // replace the whole template with the one their calculator returns.
            templateLine.Amount.Value = wage.CalculateAmount(EmployeePaymentTemplate, operation.EditedLine);
        }

        private void Recalculate(HourlyWageBaseAmountDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            var wage = new HourlyWage(operation.PayrollSettings, employee, operation.PayrollCategories);
            // The returned template replaces the property, so operations that run after this one
            // see its changes. templateLine serves only as the presence check.
            EmployeePaymentTemplate = wage.CalculateBaseAmount(EmployeePaymentTemplate, operation.EditedLine);
        }

        private void Recalculate(SalaryWageBaseAmountDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            var wage = new SalaryWage(operation.PayrollSettings, employee);
            EmployeePaymentTemplate = wage.CalculateBaseAmount(EmployeePaymentTemplate, operation.EditedLine);
        }

        private void Recalculate(DeductionDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            // A category whose CalculationBasis is 0 keeps its current amount. The check indexes
            // PayrollCategories directly by the operation's category id.
            if (operation.PayrollCategories[operation.PayrollCategoryId].CalculationBasis == 0)
                return;

            var deduction = new Deduction(
                operation.PayRun, operation.PayrollSettings, employee, operation.PayrollCategories,
                operation.PayrollHistories);
            // This runs at rank 5, after every wage operation, so the amount is calculated from a
            // template whose wages are already settled.
            templateLine.Amount.Value = deduction.CalculateAmount(EmployeePaymentTemplate, operation.PayrollCategoryId);
        }

        private void Recalculate(SuperannuationDeductionBeforeTaxDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            if (operation.PayrollCategories[operation.PayrollCategoryId].CalculationBasis == 0)
                return;

            var superannuation = new SuperannuationDeductionBeforeTax(
                operation.PayRun, operation.PayrollSettings, employee, operation.PayrollCategories,
                operation.PayrollHistories);
            templateLine.Amount.Value = superannuation.CalculateAmount(
                EmployeePaymentTemplate, operation.PayrollCategoryId);
        }

        private void Recalculate(TaxPayrollDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            // The other overloads hand their calculator the operation's whole
            // EmployeePayrollDetailsList. Tax instead picks the one employee whose details match
            // the template's EmployeeId, and that employee's TaxTableId selects the tax table.
            var employee = operation.EmployeePayrollDetailsList.GetEmployeePayrollDetailsByEmployeeId(EmployeePaymentTemplate.EmployeeId);
            var associatedCalculationIds = operation.PayrollCategories.GetPayrollCategoryById(operation.PayrollCategoryId)
                                            .AssociatedCalculationPayrollCategoryIds;
            var taxTable = operation.TaxTables.GetTaxTableById(employee.TaxTableId);
            var tax = new Tax(operation.PayRun, operation.PayrollCategories, operation.PayrollHistories,
                associatedCalculationIds, taxTable, employee, EmployeePaymentTemplate);
            templateLine.Amount.Value = tax.CalculateAmount();
        }

        private void Recalculate(ExpenseDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            var expense = new Expense(operation.PayRun, operation.PayrollSettings, employee, operation.PayrollCategories, operation.PayrollHistories);
            templateLine.Amount.Value = expense.CalculateAmount(EmployeePaymentTemplate, operation.PayrollCategoryId);
        }

        private void Recalculate(SuperannuationDeductionAfterTaxDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            if (operation.PayrollCategories[operation.PayrollCategoryId].CalculationBasis == 0)
                return;

            var superannuation = new SuperannuationDeductionAfterTax(
                operation.PayRun, operation.PayrollSettings, employee, operation.PayrollCategories,
                operation.PayrollHistories);
            templateLine.Amount.Value = superannuation.CalculateAmount(
                EmployeePaymentTemplate, operation.PayrollCategoryId);
        }

        private void Recalculate(SuperannuationExpenseDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            if (operation.PayrollCategories[operation.PayrollCategoryId].CalculationBasis == 0)
                return;

            // Only this calculator also receives the operation's IsSuperContributionsCapEnabled
            // flag.
            var superannuation = new SuperannuationExpense(operation.PayRun, operation.PayrollSettings, employee, operation.PayrollCategories, operation.PayrollHistories, operation.IsSuperContributionsCapEnabled);
            templateLine.Amount.Value = superannuation.CalculateAmount(EmployeePaymentTemplate, operation.PayrollCategoryId);
        }

        private void Recalculate(HourlyWageBaseHoursDependencyOperation operation)
        {
            var templateLine = EmployeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            var wage = new HourlyWage(operation.PayrollSettings, employee, operation.PayrollCategories);
            // Ranked 1, so the template returned here is in place before any hourly or salary
            // amount is calculated.
            EmployeePaymentTemplate = wage.CalculateBaseHours(EmployeePaymentTemplate, operation.EditedLine);
        }

        private void Recalculate(EntitlementDependencyOperation operation)
        {
            // Entitlement lines are found by EntitlementPayrollCategoryId among the template's
            // entitlement lines, not by the financial-line lookup the other overloads use. The
            // first match wins.
            var templateLine = EmployeePaymentTemplate.Lines
                                .OfType<IEmployeePaymentTemplateEntitlementLine>()
                                .FirstOrDefault(l => l.EntitlementPayrollCategoryId == operation.PayrollCategoryId);
            if (templateLine == null)
                return;

            var employee = operation.EmployeePayrollDetailsList;
            var entitlement = new Entitlement(operation.PayRun, operation.PayrollSettings, employee, operation.PayrollCategories,
                operation.PayrollHistories);
            // Writes hours, not an amount. This is ranked last, so the calculation sees every
            // other recalculated line.
            templateLine.Hours = entitlement.CalculateHours(EmployeePaymentTemplate, operation.PayrollCategoryId);
        }

        private class PayrollDependencyOperationComparer : IComparer<IPayrollDependencyOperation>
        {
            /// <summary>
            /// Rank for each concrete operation type; lower ranks run first. Lookup is by exact
            /// runtime type, so a subclass of a listed type has no rank.
            /// </summary>
            private readonly IDictionary<System.Type, int> _orderedPayrollDependencyOperationList =
                new Dictionary<System.Type, int>
                {
                    {typeof(RoundAmountDependencyOperation), 0},
                    {typeof(HourlyWageBaseHoursDependencyOperation), 1},
                    {typeof(HourlyWageAmountDependencyOperation), 2},
                    {typeof(HourlyWageBaseAmountDependencyOperation), 3},
                    {typeof(SalaryWageBaseAmountDependencyOperation), 4},
                    {typeof(DeductionDependencyOperation), 5},
                    {typeof(SuperannuationDeductionBeforeTaxDependencyOperation), 6},
                    {typeof(TaxPayrollDependencyOperation), 7},
                    {typeof(ExpenseDependencyOperation), 8},
                    {typeof(SuperannuationDeductionAfterTaxDependencyOperation), 9},
                    {typeof(SuperannuationExpenseDependencyOperation), 10},
                    {typeof(EntitlementDependencyOperation), 11}
                };

            public int Compare(IPayrollDependencyOperation x, IPayrollDependencyOperation y)
            {
                if (_orderedPayrollDependencyOperationList.TryGetValue(x.GetType(), out int xRank) &&
                    _orderedPayrollDependencyOperationList.TryGetValue(y.GetType(), out int yRank))
                    return xRank.CompareTo(yRank);

                // When either type has no rank, x is reported as greater, whichever of the pair is
                // the unranked one.
                return 1;
            }
        }
    }
}
