/*
 * Wraps a single edited financial template line as a dependency operation. That line is its only
 * input, and it is set once in the constructor without a null check.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region Using Directives

    using VALNEVIK.Huxley.API.Entities.PayrollAU;

    #endregion

    public class RoundAmountDependencyOperation : IPayrollDependencyOperation
    {
        public RoundAmountDependencyOperation(IEmployeePaymentTemplateFinancialLine editedLine)
        {
            EditedLine = editedLine;
        }

        public IEmployeePaymentTemplateFinancialLine EditedLine { get; private set; }
    }
}
