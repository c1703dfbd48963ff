namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region Using Directives

    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    /// <summary>
    /// Holds the inputs for a salary wage base amount dependency: payroll settings, an int-keyed
    /// employee detail lookup, an edited line and a target category id. It is the only operation
    /// here with settings but no payroll category lookup. The constructor stores each value
    /// unchecked, and none can be reassigned afterwards.
    /// </summary>
    public class SalaryWageBaseAmountDependencyOperation : IPayrollDependencyOperation
    {
        public SalaryWageBaseAmountDependencyOperation(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IEmployeePaymentTemplateHourlyWagesLine editedLine, int payrollCategoryId)
        {
            PayrollSettings = payrollSettings;
            EmployeePayrollDetailsList = employeePayrollDetailsList;
            EditedLine = editedLine;
            PayrollCategoryId = payrollCategoryId;
        }

        public IPayrollSettingsProjection PayrollSettings { get; private set; }

        public IDictionary<int, IEmployeePayrollDetailProjection> EmployeePayrollDetailsList { get; private set; }

        /// <summary>
        /// Typed as an hourly wages template line, the same type the hourly operations hold.
        /// </summary>
        public IEmployeePaymentTemplateHourlyWagesLine EditedLine { get; private set; }

        public int PayrollCategoryId { get; private set; }
    }
}
