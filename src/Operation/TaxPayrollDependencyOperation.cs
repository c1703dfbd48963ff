/*
 * Bundles the inputs for a tax dependency: pay run, a list of tax tables, int-keyed employee
 * detail and category lookups, ulong-keyed register histories and a target category id. It takes
 * tax tables in place of the payroll settings the other run-based operations hold. References are
 * stored unchecked and cannot be reassigned after construction. The list and dictionaries are
 * shared with the caller.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region using statements...

    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.DTO;
    using VALNEVIK.Huxley.API.Projections;

    #endregion

    public class TaxPayrollDependencyOperation : IPayrollDependencyOperation
    {
        public TaxPayrollDependencyOperation(IPayRun payRun, IList<ITaxTableProjection> taxTables, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories, IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> payrollHistories, int payrollCategoryId)
        {
            PayRun = payRun;
            TaxTables = taxTables;
            EmployeePayrollDetailsList = employeePayrollDetailsList;
            PayrollCategories = payrollCategories;
            PayrollHistories = payrollHistories;
            PayrollCategoryId = payrollCategoryId;
        }

        public IPayRun PayRun { get; private set; }

        /// <summary>
        /// The same list object the caller passed in, so later additions or removals through it
        /// show here.
        /// </summary>
        public IList<ITaxTableProjection> TaxTables { get; private set; }

        public IDictionary<int, IEmployeePayrollDetailProjection> EmployeePayrollDetailsList { get; private set; }

        public IDictionary<int, IPayrollCategoryProjection> PayrollCategories { get; private set; }

        public IDictionary<ulong, IEmployeePayrollCategoryRegistersProjection> PayrollHistories { get; private set; }

        public int PayrollCategoryId { get; private set; }
    }
}
