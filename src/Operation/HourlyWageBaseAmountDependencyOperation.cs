/*
 * Holds the inputs for an hourly wage base amount dependency: payroll settings, int-keyed employee
 * detail and category lookups, the edited hourly wages line and a target category id. It has the
 * same members as the hourly wage amount operation. Without an access modifier the class is
 * internal to its assembly. Values are stored unchecked and fixed after construction.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region Using Directives

    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    class HourlyWageBaseAmountDependencyOperation : IPayrollDependencyOperation
    {
        public HourlyWageBaseAmountDependencyOperation(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IEmployeePaymentTemplateHourlyWagesLine editedLine, int payrollCategoryId)
        {
            PayrollSettings = payrollSettings;
            EmployeePayrollDetailsList = employeePayrollDetailsList;
            PayrollCategories = payrollCategories;
            EditedLine = editedLine;
            PayrollCategoryId = payrollCategoryId;
        }

        public IPayrollSettingsProjection PayrollSettings { get; private set; }

        public IDictionary<int, IEmployeePayrollDetailProjection> EmployeePayrollDetailsList { get; private set; }

        public IDictionary<int, IPayrollCategoryProjection> PayrollCategories { get; private set; }

        /// <summary>
        /// The same line object the caller passed in; it is not copied.
        /// </summary>
        public IEmployeePaymentTemplateHourlyWagesLine EditedLine { get; private set; }

        public int PayrollCategoryId { get; private set; }
    }
}
