// Stand-in for the maker's API (VALNEVIK.Huxley.API), which can't be had: the application
// exception, the operation marker and the enums that the engine reads, with the codes its own
// mapping tables spell out.
using System;

namespace VALNEVIK.Huxley.API
{
    public enum ExceptionCodes
    {
        ALGXInvalidOperation
    }

    public class HuxleyApplicationException : Exception
    {
        public HuxleyApplicationException(ExceptionCodes code, string message) : base(message)
        {
        }
    }
}

namespace VALNEVIK.Huxley.API.Operations
{
    /// <summary>
    /// Marks an operation that can be added to a context tree.
    /// </summary>
    public interface IBusinessOperation
    {
    }
}

namespace VALNEVIK.Huxley.API.Entities
{
    public enum FrequencyOfPay
    {
        Weekly,
        Fortnightly,
        Monthly,
        TwiceMonthly,
        Quarterly
    }

    public enum EmployeePayBasis
    {
        Hourly,
        Salaried
    }

    public enum EmployeeDeductionBasis
    {
        UserEntered,
        PercentageOfGrossPay,
        FixedDollar
    }

    public enum EmployeeCalculationPeriod
    {
        PerPayPeriod,
        Month,
        Year,
        Hour,
        Quarter
    }

    public enum EmployeeLimitBasisPeriod
    {
        PerPayPeriod,
        Month,
        Year,
        Hour,
        Quarter
    }
}

namespace VALNEVIK.Huxley.API.Enums
{
    public enum HourlyWagesPayRate
    {
        BaseRate,
        FixedHourlyRate
    }
}

namespace VALNEVIK.Huxley.API.Enums.Payroll
{
    public enum WagePayrollCategoryType
    {
        SalaryWage,
        HourlyWage
    }

    public enum EmployeePaymentFrequency
    {
        Weekly,
        FinalPay
    }

    public enum TerminationReason
    {
        Voluntary,
        Involuntary
    }

    public enum DeductionCalculationBasisType
    {
        UserEntered,
        Percentage,
        FixedDollars
    }

    public enum DeductionCalculationBasisPeriod
    {
        PayPeriod,
        Month,
        Year,
        Hours
    }

    public enum DeductionLimitBasisPeriod
    {
        PayPeriod,
        Month,
        Year,
        Quarter
    }
}

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public enum PayrollCategoryType
    {
        NoType,
        Wage,
        Deduction,
        Expense,
        Tax,
        SuperannuationDeductionBeforeTax,
        SuperannuationDeductionAfterTax,
        SuperannuationExpense,
        Entitlement,
        GrossWages,
        Contribution,
        SalaryWage,
        HourlyWage
    }
}
