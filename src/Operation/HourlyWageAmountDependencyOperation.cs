/*
 * Gathers the inputs for an hourly wage amount dependency. These are payroll settings, int-keyed
 * employee detail and category lookups, the hourly wages template line being edited, and a target
 * category id. Unlike the run-based operations, it takes no pay run and no register histories. The
 * constructor stores the values without null checks, and they cannot be reassigned afterwards.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region Using Directives

    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    public class HourlyWageAmountDependencyOperation : IPayrollDependencyOperation
    {
        public HourlyWageAmountDependencyOperation(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IEmployeePaymentTemplateHourlyWagesLine editedLine, int payrollCategoryId)
        {
            this.PayrollSettings = payrollSettings;
            this.EmployeePayrollDetailsList = employeePayrollDetailsList;
            this.PayrollCategories = payrollCategories;
            this.EditedLine = editedLine;
            this.PayrollCategoryId = payrollCategoryId;
        }

        public IPayrollSettingsProjection PayrollSettings { get; private set; }

        public IDictionary<int, IEmployeePayrollDetailProjection> EmployeePayrollDetailsList { get; private set; }

        public IDictionary<int, IPayrollCategoryProjection> PayrollCategories { get; private set; }

        /// <summary>
        /// Held by reference, so edits made to the line elsewhere are visible through this
        /// property.
        /// </summary>
        public IEmployeePaymentTemplateHourlyWagesLine EditedLine { get; private set; }

        public int PayrollCategoryId { get; private set; }
    }
}
