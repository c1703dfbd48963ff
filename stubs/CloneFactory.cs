// Stand-in for VALNEVIK.ARLive.Dynamic, which can't be had: only the CloneFactory.Copy that the
// engine calls.
using System.Reflection;

namespace VALNEVIK.ARLive.Dynamic
{
    public static class CloneFactory
    {
        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A shallow copy of the object handed in, so setting a property on the copy leaves the
        /// original as it was.
        /// </summary>
        public static TTarget Copy<TSource, TTarget, TContract>(TSource source)
        {
            return (TTarget)MemberwiseCloneMethod.Invoke(source, null);
        }
    }
}
