// Stand-in for the maker's API (VALNEVIK.Huxley.API.DTO and .Projections), which can't be had:
// the pay run, settings, employee details, categories, history registers and tax tables that the
// engine reads, each as an interface with a plain class for callers to fill in.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.Huxley.API.DTO
{
    public interface IPayRun
    {
        DateTime PaymentDate { get; }
        EmployeePaymentFrequency PaymentFrequency { get; }
        int StandardPayPeriod { get; }
        int LeaveInAdvancePeriod { get; }
    }

    public class PayRun : IPayRun
    {
        public DateTime PaymentDate { get; set; }
        public EmployeePaymentFrequency PaymentFrequency { get; set; }
        public int StandardPayPeriod { get; set; }
        public int LeaveInAdvancePeriod { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Projections
{
    public interface IPayrollSettingsProjection
    {
        int DefaultSalaryWagesPayrollCategoryId { get; }
        int DefaultHourlyWagesPayrollCategoryId { get; }
    }

    public class PayrollSettingsProjection : IPayrollSettingsProjection
    {
        public int DefaultSalaryWagesPayrollCategoryId { get; set; }
        public int DefaultHourlyWagesPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailProjection
    {
        int Id { get; }
        FrequencyOfPay PayFrequency { get; }
        EmployeePayBasis PayBasis { get; }
        decimal HourlyRate { get; }
        decimal AnnualSalary { get; }
        decimal WeeklyPayPeriodHours { get; }
        decimal PreviousPaysThisMonth { get; }
        DateTime? DateOfBirth { get; }
        int? TaxTableId { get; }
        decimal WithholdingVariationRate { get; }
        decimal TotalRebates { get; }
        decimal ExtraTax { get; }
        IList<IEmployeePayrollDetailsUserDefinedLine> StandardPay { get; }
    }

    public class EmployeePayrollDetailProjection : IEmployeePayrollDetailProjection
    {
        public int Id { get; set; }
        public FrequencyOfPay PayFrequency { get; set; }
        public EmployeePayBasis PayBasis { get; set; }
        public decimal HourlyRate { get; set; }
        public decimal AnnualSalary { get; set; }
        public decimal WeeklyPayPeriodHours { get; set; }
        public decimal PreviousPaysThisMonth { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public int? TaxTableId { get; set; }
        public decimal WithholdingVariationRate { get; set; }
        public decimal TotalRebates { get; set; }
        public decimal ExtraTax { get; set; }
        public IList<IEmployeePayrollDetailsUserDefinedLine> StandardPay { get; set; } = new List<IEmployeePayrollDetailsUserDefinedLine>();
    }

    public interface IPayrollCategoryProjection
    {
        int Id { get; }
        string Description { get; }
        bool IsSystem { get; }
        PayrollCategoryType Type { get; }
        WagePayrollCategoryType? WageType { get; }
        bool? AutoAdjustBase { get; }
        HourlyWagesPayRate PayRate { get; }
        decimal? PayRateMultiplier { get; }
        decimal? FixedHourlyPayRate { get; }
        int? CalculationBasis { get; set; }
        int? ContributionBasis { get; }
        int? CalculationBasisPayrollCategoryId { get; }
        int? CalculationBasisPeriod { get; }
        decimal? CalculationBasisAmount { get; }
        decimal? CalculationBasisPercentage { get; }
        decimal? CalculationBasisHours { get; }
        decimal? Threshold { get; }
        decimal? Exclusion { get; }
        int? LimitType { get; }
        int? LimitBasisPeriod { get; }
        decimal? LimitAmount { get; }
        decimal? LimitPercentage { get; }
        int[] AssociatedCalculationPayrollCategoryIds { get; }
        int[] AssociatedLimitPayrollCategoryIds { get; }
    }

    public class PayrollCategoryProjection : IPayrollCategoryProjection
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool IsSystem { get; set; }
        public PayrollCategoryType Type { get; set; }
        public WagePayrollCategoryType? WageType { get; set; }
        public bool? AutoAdjustBase { get; set; }
        public HourlyWagesPayRate PayRate { get; set; }
        public decimal? PayRateMultiplier { get; set; }
        public decimal? FixedHourlyPayRate { get; set; }
        public int? CalculationBasis { get; set; }
        public int? ContributionBasis { get; set; }
        public int? CalculationBasisPayrollCategoryId { get; set; }
        public int? CalculationBasisPeriod { get; set; }
        public decimal? CalculationBasisAmount { get; set; }
        public decimal? CalculationBasisPercentage { get; set; }
        public decimal? CalculationBasisHours { get; set; }
        public decimal? Threshold { get; set; }
        public decimal? Exclusion { get; set; }
        public int? LimitType { get; set; }
        public int? LimitBasisPeriod { get; set; }
        public decimal? LimitAmount { get; set; }
        public decimal? LimitPercentage { get; set; }
        public int[] AssociatedCalculationPayrollCategoryIds { get; set; } = new int[0];
        public int[] AssociatedLimitPayrollCategoryIds { get; set; } = new int[0];
    }

    /// <summary>
    /// What one employee was paid under one category, a register a month; Month counts the
    /// financial year's months from July as 0.
    /// </summary>
    public interface IEmployeePayrollCategoryRegistersProjection
    {
        int EmployeePayrollDetailsId { get; }
        int PayrollCategoryId { get; }
        IList<PayrollCategoryRegister> Registers { get; }
    }

    public class EmployeePayrollCategoryRegistersProjection : IEmployeePayrollCategoryRegistersProjection
    {
        public int EmployeePayrollDetailsId { get; set; }
        public int PayrollCategoryId { get; set; }
        public IList<PayrollCategoryRegister> Registers { get; set; } = new List<PayrollCategoryRegister>();
    }

    public class PayrollCategoryRegister
    {
        public int Month { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// A tax scale: its lines run by rising upper earnings bound.
    /// </summary>
    public interface ITaxTableProjection
    {
        int Id { get; }
        string Description { get; }
        bool FlatTaxTreatment { get; }
        bool AlwaysRoundDown { get; }
        IList<TaxTableLine> Lines { get; }
    }

    public class TaxTableProjection : ITaxTableProjection
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool FlatTaxTreatment { get; set; }
        public bool AlwaysRoundDown { get; set; }
        public IList<TaxTableLine> Lines { get; set; } = new List<TaxTableLine>();
    }

    /// <summary>
    /// Earnings below UpperEarningsBound are taxed at TaxRate times earnings less TaxAmount.
    /// </summary>
    public class TaxTableLine
    {
        public decimal UpperEarningsBound { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
