// Stand-in for BrightSword.SwissKnife, which no package registry here serves: only the Maybe
// extension that the engine calls.
using System;

namespace BrightSword.SwissKnife
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Gives f(value), or the default of the result when value is null, so lookups can be
        /// chained without null checks.
        /// </summary>
        public static TResult Maybe<T, TResult>(this T value, Func<T, TResult> f)
        {
            return value == null ? default(TResult) : f(value);
        }
    }
}
