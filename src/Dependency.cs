/*
 * Recalculates a payment template after one of its lines is edited. Business operations are
 * collected as children of a Tree<IBusinessOperation>, and the whole tree is then applied through
 * an EmployeePaymentTemplateVisitor. RecalculateAmount and RecalculateHours find the payroll
 * categories that depend on the edited line's category. BuildPayrollDependencyOperation turns each
 * such category into an operation chosen by its category type, skipping categories the template
 * has no financial line for. RecalculateHours adds hour-driven operations and, for hourly lines,
 * continues into RecalculateAmount on the same tree, so each call applies the tree once.
 * Afterwards, lines whose category does not auto-adjust its base get their amended fields copied
 * from the current values.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Operations;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.Utilities.Core;
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Operation;
using VALNEVIK.ARLive.PayrollEngine.Visitor;

namespace VALNEVIK.ARLive.PayrollEngine
{
    public class Dependency
    {
        private readonly IPayRun _payRun;
        private readonly IList<ITaxTableProjection> _taxTables;
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;
        /// <summary>
        /// This list is copied from the dictionary's values once, at construction. Categories added
        /// to the dictionary later are missing from the list passed to DependentPayrollCategoryIds.
        /// </summary>
        private readonly IList<IPayrollCategoryProjection> _payrollCategoriesAsList;
        private readonly IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> _payrollHistories;
        /// <summary>
        /// This flag is only forwarded to SuperannuationExpenseDependencyOperation.
        /// </summary>
        private readonly bool _isSuperContributionsCapEnabled;
        public Dependency(IPayRun payRun, IList<ITaxTableProjection> taxTables, IPayrollSettingsProjection payrollSettings,
            IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList,
            IDictionary<int, IPayrollCategoryProjection> payrollCategories,
            IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, bool isSuperContributionsCapEnabled = false)
        {
            _payRun = payRun;
            _taxTables = taxTables;
            _payrollSettings = payrollSettings;
            _employeePayrollDetailsList = employeePayrollDetailsList;
            _payrollCategories = payrollCategories;
            // Arguments are not null-checked here, but a null category dictionary fails on this
            // line with a NullReferenceException.
            _payrollCategoriesAsList = _payrollCategories.Values.ToList();
            _payrollHistories = payrollHistories;
            _isSuperContributionsCapEnabled = isSuperContributionsCapEnabled;
        }

        public IEmployeePaymentTemplate RecalculateAmount(Tree<IBusinessOperation> context, IEmployeePaymentTemplate employeePaymentTemplate,
            IEmployeePaymentTemplateFinancialLine editedLine)
        {
            // The rounding operation for the edited line is added to the tree before any
            // dependent-category operations.
            context.AddChild(new RoundAmountDependencyOperation(editedLine));
            // The type tests run in order, and the first match wins. A line type matching none of
            // them adds only the rounding operation before the tree is applied.
            if (editedLine is IEmployeePaymentTemplateHourlyWagesLine)
            {
                var hourlyWageLine = (IEmployeePaymentTemplateHourlyWagesLine)editedLine;
                // The indexer throws KeyNotFoundException if the line's category id is missing.
                // Only this hourly branch passes the edited line on, so wage operations built from
                // the other branches receive null.
                foreach (var payrollCategoryId in _payrollCategories[hourlyWageLine.HourlyWagesPayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId, hourlyWageLine);
                }
            }
            else if (editedLine is IEmployeePaymentTemplateLine)
            {
                var salaryWageLine = (IEmployeePaymentTemplateLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[salaryWageLine.PayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId);
                }
            }
            else if (editedLine is IEmployeePaymentTemplateDeductionLine)
            {
                var deductionLine = (IEmployeePaymentTemplateDeductionLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[deductionLine.DeductionPayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId);
                }
            }
            else if (editedLine is IEmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine)
            {
                var beforeTaxDeductionLine = (IEmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[beforeTaxDeductionLine.SuperannuationDeductionBeforeTaxPayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId);
                }
            }
            else if (editedLine is IEmployeePaymentTemplateSuperannuationDeductionAfterTaxLine)
            {
                var afterTaxDeductionLine = (IEmployeePaymentTemplateSuperannuationDeductionAfterTaxLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[afterTaxDeductionLine.SuperannuationDeductionAfterTaxPayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId);
                }
            }
            else if (editedLine is IEmployeePaymentTemplateSuperannuationExpenseLine)
            {
                var superExpenseLine = (IEmployeePaymentTemplateSuperannuationExpenseLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[superExpenseLine.SuperannuationExpensePayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId);
                }
            }
            else if (editedLine is IEmployeePaymentTemplateExpenseLine)
            {
                var expenseLine = (IEmployeePaymentTemplateExpenseLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[expenseLine.ExpensePayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildPayrollDependencyOperation(context, employeePaymentTemplate, payrollCategoryId);
                }
            }
            // Mapping covers every child in the tree, including any that the caller added before
            // this call, such as the hour operations from RecalculateHours.
            employeePaymentTemplate = ApplyPayrollDependencyOperation(context, employeePaymentTemplate);
            // The amended fields are synced after the tree is applied, so they pick up the
            // recalculated amount and hours.
            UpdateAmendedAmountsForLinesThatDoNotAffectBaseWages(editedLine);
            return employeePaymentTemplate;
        }

        public IEmployeePaymentTemplate RecalculateHours(Tree<IBusinessOperation> context, IEmployeePaymentTemplate employeePaymentTemplate,
            IEmployeePaymentTemplateLineBase editedLine)
        {

            // Only hourly wage lines add hour-driven operations. Any other line type goes straight
            // to applying whatever the tree already holds.
            if (editedLine is IEmployeePaymentTemplateHourlyWagesLine)
            {
                var hourlyWageLine = (IEmployeePaymentTemplateHourlyWagesLine)editedLine;
                foreach (var payrollCategoryId in _payrollCategories[hourlyWageLine.HourlyWagesPayrollCategoryId].DependentPayrollCategoryIds(_payrollCategoriesAsList, _payrollSettings))
                {
                    BuildDependencyOperationsForHourlyCalculations(context, payrollCategoryId, hourlyWageLine);
                }
            }
            // For hourly lines this step also runs RecalculateAmount, which syncs amended fields
            // itself. The sync below is therefore repeated on the same values.
            employeePaymentTemplate = RecalculateEditedLineAmountAndDependentAmounts(context, employeePaymentTemplate, editedLine);

            UpdateAmendedAmountsForLinesThatDoNotAffectBaseWages(editedLine);
            return employeePaymentTemplate;
        }

        private IEmployeePaymentTemplate RecalculateEditedLineAmountAndDependentAmounts(Tree<IBusinessOperation> context, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateLineBase editedLine)
        {
            if (editedLine is IEmployeePaymentTemplateHourlyWagesLine)
            {
                var hourlyWageLine = (IEmployeePaymentTemplateHourlyWagesLine)editedLine;
                // The edited line's own amount operation is added before RecalculateAmount appends
                // the rounding and dependent-amount operations to the same tree.
                context.AddChild(new HourlyWageAmountDependencyOperation(_payrollSettings, _employeePayrollDetailsList, _payrollCategories, hourlyWageLine, hourlyWageLine.HourlyWagesPayrollCategoryId));
                employeePaymentTemplate = RecalculateAmount(context, employeePaymentTemplate, hourlyWageLine);
            }
            else
            {
                // Non-hourly lines reach here without RecalculateAmount, so the tree is applied
                // directly.
                employeePaymentTemplate = ApplyPayrollDependencyOperation(context, employeePaymentTemplate);
            }
            return employeePaymentTemplate;
        }

        private void UpdateAmendedAmountsForLinesThatDoNotAffectBaseWages(IEmployeePaymentTemplateLineBase editedLine)
        {
            if (editedLine is IEmployeePaymentTemplateHourlyWagesLine)
            {
                var hourlyWagesLine = (IEmployeePaymentTemplateHourlyWagesLine)editedLine;
                // A null AutoAdjustBase counts as false, so the amended hours and amount are
                // copied from the current values. Amount.Value throws InvalidOperationException if
                // Amount is null.
                if (!_payrollCategories[hourlyWagesLine.HourlyWagesPayrollCategoryId].AutoAdjustBase.GetValueOrDefault())
                {
                    hourlyWagesLine.AmendedHours = hourlyWagesLine.Hours;
                    hourlyWagesLine.AmendedAmount = hourlyWagesLine.Amount.Value;
                    return;
                }
            }
            else if (editedLine is IEmployeePaymentTemplateLine)
            {
                var line = (IEmployeePaymentTemplateLine)editedLine;
                // Non-hourly template lines copy only the amount, because they carry no hours.
                if (!_payrollCategories[line.PayrollCategoryId].AutoAdjustBase.GetValueOrDefault())
                {
                    line.AmendedAmount = line.Amount.Value;
                }
            }
        }

        private void BuildDependencyOperationsForHourlyCalculations(Tree<IBusinessOperation> context,
            int dependentPayrollCategoryId, IEmployeePaymentTemplateHourlyWagesLine line)
        {
            var dependentPayrollCategory = _payrollCategories[dependentPayrollCategoryId];

            // In the hours path, a dependent category gets an operation only if it is an hourly
            // wage (base hours) or an entitlement. Other dependent types are handled by the amount
            // pass that follows.
            if (dependentPayrollCategory.Type == PayrollCategoryType.Wage && dependentPayrollCategory.WageType == WagePayrollCategoryType.HourlyWage)
            {
                context.AddChild(new HourlyWageBaseHoursDependencyOperation(_payrollSettings, _employeePayrollDetailsList, _payrollCategories, line, dependentPayrollCategoryId));
            }
            if (dependentPayrollCategory.Type == PayrollCategoryType.Entitlement)
            {
                context.AddChild(new EntitlementDependencyOperation(_payRun, _payrollSettings, _employeePayrollDetailsList, _payrollCategories, _payrollHistories, dependentPayrollCategoryId));
            }
        }

        private IEmployeePaymentTemplate ApplyPayrollDependencyOperation(Tree<IBusinessOperation> context, IEmployeePaymentTemplate employeePaymentTemplate)
        {
            // The visitor's template, not the argument, is returned, which is why callers reassign
            // from the return value.
            var employeePaymentTemplateVisitor = new EmployeePaymentTemplateVisitor(employeePaymentTemplate);
            context.Map(employeePaymentTemplateVisitor);
            return employeePaymentTemplateVisitor.EmployeePaymentTemplate;
        }

        private Tree<IBusinessOperation> BuildPayrollDependencyOperation(Tree<IBusinessOperation> context,
            IEmployeePaymentTemplate employeePaymentTemplate, int payrollCategoryId, IEmployeePaymentTemplateHourlyWagesLine editedLine = null)
        {
            // A dependent category the template has no financial line for adds no operation. The
            // context is returned unchanged in that case.
            if (employeePaymentTemplate.GetEmployeePaymentTemplateFinancialLine(payrollCategoryId) == null)
            {
                return context;
            }
            var payrollCategory = _payrollCategories[payrollCategoryId];
            // Category types without a case here, such as Entitlement, add no operation in the
            // amount pass.
            switch (payrollCategory.Type)
            {
                case PayrollCategoryType.Wage:
                    if (payrollCategory.WageType == WagePayrollCategoryType.HourlyWage)
                    {
                        context.AddChild(new HourlyWageBaseAmountDependencyOperation(_payrollSettings,
                            _employeePayrollDetailsList, _payrollCategories, editedLine,
                            payrollCategoryId));
                    }
                    else
                    {
                        // Non-hourly wage dependents get the salary operation. editedLine is null
                        // unless the call came from the hourly branch of RecalculateAmount.
                        context.AddChild(new SalaryWageBaseAmountDependencyOperation(_payrollSettings,
                            _employeePayrollDetailsList,
                            editedLine,
                            payrollCategoryId));
                    }
                    break;
                case PayrollCategoryType.Deduction:
                    context.AddChild(new DeductionDependencyOperation(_payRun, _payrollSettings,
                        _employeePayrollDetailsList, _payrollCategories, _payrollHistories, payrollCategoryId));
                    break;
                case PayrollCategoryType.Expense:
                    context.AddChild(new ExpenseDependencyOperation(_payRun, _payrollSettings,
                        _employeePayrollDetailsList, _payrollCategories, _payrollHistories, payrollCategoryId));
                    break;
                case PayrollCategoryType.Tax:
                    context.AddChild(new TaxPayrollDependencyOperation(_payRun, _taxTables,
                        _employeePayrollDetailsList, _payrollCategories, _payrollHistories, payrollCategoryId));
                    break;
                case PayrollCategoryType.SuperannuationDeductionBeforeTax:
                    context.AddChild(new SuperannuationDeductionBeforeTaxDependencyOperation(_payRun, _payrollSettings,
                        _employeePayrollDetailsList, _payrollCategories, _payrollHistories, payrollCategoryId));
                    break;
                case PayrollCategoryType.SuperannuationDeductionAfterTax:
                    context.AddChild(new SuperannuationDeductionAfterTaxDependencyOperation(_payRun, _payrollSettings,
                        _employeePayrollDetailsList, _payrollCategories, _payrollHistories, payrollCategoryId));
                    break;
                case PayrollCategoryType.SuperannuationExpense:
                    context.AddChild(new SuperannuationExpenseDependencyOperation(_payRun, _payrollSettings,
                        _employeePayrollDetailsList, _payrollCategories, _payrollHistories, payrollCategoryId, _isSuperContributionsCapEnabled));
                    break;
            }
            return context;
        }
    }
}
