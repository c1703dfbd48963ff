/*
 * Holds the inputs for a superannuation expense dependency: pay run, payroll settings, int-keyed
 * employee detail and category lookups, ulong-keyed register histories and a target category id.
 * It adds a flag for the super contributions cap, which no other operation here carries. The
 * constructor stores everything unchecked, and the private setters keep the values fixed
 * afterwards.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region Using Directives

    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.DTO;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    public class SuperannuationExpenseDependencyOperation : IPayrollDependencyOperation
    {
        /// <summary>
        /// isSuperContributionsCapEnabled is optional, so a caller that leaves it out gets false.
        /// </summary>
        public SuperannuationExpenseDependencyOperation(IPayRun payRun, IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, int payrollCategoryId,  bool isSuperContributionsCapEnabled = false)
        {
            PayRun = payRun;
            PayrollSettings = payrollSettings;
            EmployeePayrollDetailsList = employeePayrollDetailsList;
            PayrollCategories = payrollCategories;
            PayrollHistories = payrollHistories;
            PayrollCategoryId = payrollCategoryId;
            IsSuperContributionsCapEnabled = isSuperContributionsCapEnabled;
        }

        public IPayRun PayRun { get; private set; }

        public IPayrollSettingsProjection PayrollSettings { get; private set; }

        public IDictionary<int, IEmployeePayrollDetailProjection> EmployeePayrollDetailsList { get; private set; }

        public IDictionary<int, IPayrollCategoryProjection> PayrollCategories { get; private set; }

        public IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> PayrollHistories { get; private set; }

        public int PayrollCategoryId { get; private set; }

        /// <summary>
        /// False unless the constructor was given true; it cannot change after construction.
        /// </summary>
        public bool IsSuperContributionsCapEnabled { get; private set; }
    }
}
