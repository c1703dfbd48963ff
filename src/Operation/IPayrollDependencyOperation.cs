namespace VALNEVIK.ARLive.PayrollEngine.Operation
{
    #region Using Directives

    using VALNEVIK.Huxley.API.Operations;

    #endregion

    /// <summary>
    /// An operation that recalculates template lines depending on an edited line; the visitor
    /// collects these from the context tree and runs them in dependency order.
    /// </summary>
    public interface IPayrollDependencyOperation : IBusinessOperation
    {
    }
}
