// Stand-in for the maker's API (VALNEVIK.Huxley.API.Entities.PayrollAU), which can't be had: an
// employee's pay template with its line types, and the user-defined lines of the employee's
// standard pay, each as an interface with a plain class for callers to fill in.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IEmployeePaymentTemplate
    {
        int EmployeeId { get; }
        decimal? FinalPayNormalGrossPay { get; }
        IList<IEmployeePaymentTemplateLineBase> Lines { get; }
    }

    public class EmployeePaymentTemplate : IEmployeePaymentTemplate
    {
        public int EmployeeId { get; set; }
        public decimal? FinalPayNormalGrossPay { get; set; }
        public IList<IEmployeePaymentTemplateLineBase> Lines { get; set; } = new List<IEmployeePaymentTemplateLineBase>();
    }

    public class Money
    {
        public decimal Value { get; set; }
    }

    public interface IEmployeePaymentTemplateLineBase
    {
    }

    public interface IEmployeePaymentTemplateFinancialLine : IEmployeePaymentTemplateLineBase
    {
        Money Amount { get; }
    }

    public abstract class EmployeePaymentTemplateFinancialLine : IEmployeePaymentTemplateFinancialLine
    {
        public Money Amount { get; set; } = new Money();
    }

    public interface IEmployeePaymentTemplateHourlyWagesLine : IEmployeePaymentTemplateFinancialLine
    {
        int HourlyWagesPayrollCategoryId { get; }
        decimal Hours { get; set; }
        decimal AmendedHours { get; set; }
        decimal AmendedAmount { get; set; }
    }

    public class EmployeePaymentTemplateHourlyWagesLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateHourlyWagesLine
    {
        public int HourlyWagesPayrollCategoryId { get; set; }
        public decimal Hours { get; set; }
        public decimal AmendedHours { get; set; }
        public decimal AmendedAmount { get; set; }
    }

    /// <summary>
    /// A wage line paid by amount, such as a salary line.
    /// </summary>
    public interface IEmployeePaymentTemplateLine : IEmployeePaymentTemplateFinancialLine
    {
        int PayrollCategoryId { get; }
        decimal AmendedAmount { get; set; }
    }

    public class EmployeePaymentTemplateLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateLine
    {
        public int PayrollCategoryId { get; set; }
        public decimal AmendedAmount { get; set; }
    }

    public interface IEmployeePaymentTemplateDeductionLine : IEmployeePaymentTemplateFinancialLine
    {
        int DeductionPayrollCategoryId { get; }
    }

    public class EmployeePaymentTemplateDeductionLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateDeductionLine
    {
        public int DeductionPayrollCategoryId { get; set; }
    }

    public interface IEmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine : IEmployeePaymentTemplateFinancialLine
    {
        int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; }
    }

    public class EmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateSuperannuationDeductionBeforeTaxLine
    {
        public int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePaymentTemplateSuperannuationDeductionAfterTaxLine : IEmployeePaymentTemplateFinancialLine
    {
        int SuperannuationDeductionAfterTaxPayrollCategoryId { get; }
    }

    public class EmployeePaymentTemplateSuperannuationDeductionAfterTaxLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateSuperannuationDeductionAfterTaxLine
    {
        public int SuperannuationDeductionAfterTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePaymentTemplateSuperannuationExpenseLine : IEmployeePaymentTemplateFinancialLine
    {
        int SuperannuationExpensePayrollCategoryId { get; }
    }

    public class EmployeePaymentTemplateSuperannuationExpenseLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateSuperannuationExpenseLine
    {
        public int SuperannuationExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePaymentTemplateExpenseLine : IEmployeePaymentTemplateFinancialLine
    {
        int ExpensePayrollCategoryId { get; }
    }

    public class EmployeePaymentTemplateExpenseLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateExpenseLine
    {
        public int ExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePaymentTemplateTaxLine : IEmployeePaymentTemplateFinancialLine
    {
        int TaxPayrollCategoryId { get; }
    }

    public class EmployeePaymentTemplateTaxLine : EmployeePaymentTemplateFinancialLine, IEmployeePaymentTemplateTaxLine
    {
        public int TaxPayrollCategoryId { get; set; }
    }

    /// <summary>
    /// Leave accrued this pay, in hours; it carries no amount.
    /// </summary>
    public interface IEmployeePaymentTemplateEntitlementLine : IEmployeePaymentTemplateLineBase
    {
        int EntitlementPayrollCategoryId { get; }
        decimal Hours { get; set; }
    }

    public class EmployeePaymentTemplateEntitlementLine : IEmployeePaymentTemplateEntitlementLine
    {
        public int EntitlementPayrollCategoryId { get; set; }
        public decimal Hours { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedLine
    {
    }

    public interface IEmployeePayrollDetailsUserDefinedDeductionLine : IEmployeePayrollDetailsUserDefinedLine
    {
        int DeductionPayrollCategoryId { get; }
        decimal? Amount { get; }
    }

    public class EmployeePayrollDetailsUserDefinedDeductionLine : IEmployeePayrollDetailsUserDefinedDeductionLine
    {
        public int DeductionPayrollCategoryId { get; set; }
        public decimal? Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine : IEmployeePayrollDetailsUserDefinedLine
    {
        int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; }
        decimal? Amount { get; }
    }

    public class EmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine : IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine
    {
        public int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }
        public decimal? Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine : IEmployeePayrollDetailsUserDefinedLine
    {
        int SuperannuationDeductionAfterTaxPayrollCategoryId { get; }
        decimal? Amount { get; }
    }

    public class EmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine : IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine
    {
        public int SuperannuationDeductionAfterTaxPayrollCategoryId { get; set; }
        public decimal? Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine : IEmployeePayrollDetailsUserDefinedLine
    {
        int SuperannuationExpensePayrollCategoryId { get; }
        decimal? Amount { get; }
    }

    public class EmployeePayrollDetailsUserDefinedSuperannuationExpenseLine : IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine
    {
        public int SuperannuationExpensePayrollCategoryId { get; set; }
        public decimal? Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedEntitlementLine : IEmployeePayrollDetailsUserDefinedLine
    {
        int EntitlementPayrollCategoryId { get; }
        decimal? Hours { get; }
    }

    public class EmployeePayrollDetailsUserDefinedEntitlementLine : IEmployeePayrollDetailsUserDefinedEntitlementLine
    {
        public int EntitlementPayrollCategoryId { get; set; }
        public decimal? Hours { get; set; }
    }
}
