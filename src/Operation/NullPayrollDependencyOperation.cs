/*
 * Implements IPayrollDependencyOperation with no members, so it carries no inputs.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    public class NullPayrollDependencyOperation : IPayrollDependencyOperation
    {
    }
}
