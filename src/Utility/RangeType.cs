/*
 * Lists three calendar spans a range can cover: month, quarter and year.
 */
namespace VALNEVIK.ARLive.PayrollEngine.Utility
{
    public enum RangeType
    {
        Month,
        Quarter,
        Year
    }
}
