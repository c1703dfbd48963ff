/*
 * Bundles the inputs for a deduction dependency into one IPayrollDependencyOperation: the pay run,
 * payroll settings, employee detail and payroll category lookups keyed by int, category register
 * histories keyed by ulong, and one target category id. The constructor stores each reference as
 * given and does not check for null. The private setters mean nothing outside the class can
 * reassign them later. The dictionaries are shared with the caller rather than copied, so later
 * changes made through them show up here.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region using statements...

    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.DTO;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    public class DeductionDependencyOperation : IPayrollDependencyOperation
    {
        public DeductionDependencyOperation(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, int payrollCategoryId)
        {
            PayRun = payRun;
            PayrollSettings = payrollSettings;
            EmployeePayrollDetailsList = employeePayrollDetailsList;
            PayrollCategories = payrollCategories;
            PayrollHistories = payrollHistories;
            PayrollCategoryId = payrollCategoryId;
        }

        public IPayRun PayRun { get; private set; }

        public IPayrollSettingsProjection PayrollSettings { get; private set; }

        public IDictionary<int, IEmployeePayrollDetailProjection> EmployeePayrollDetailsList { get; private set; }

        public IDictionary<int, IPayrollCategoryProjection> PayrollCategories { get; private set; }

        public IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> PayrollHistories { get; private set; }

        /// <summary>
        /// The one category this operation concerns; nothing here checks that it is a key of
        /// PayrollCategories.
        /// </summary>
        public int PayrollCategoryId { get; private set; }
    }
}
