namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declares the attribute the compiler needs for extension methods when building against a
    /// 2.0-era framework; a clash is possible if the real one is also referenced.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    {
    }
}

namespace System.Collections.Generic
{
    using System.Runtime.CompilerServices;
    using System.Collections;

    public static class IEnumerableExtension
    {
        public static IEnumerable<T> Cast<T>(this IEnumerable source)
        {
            // Each element is cast as it is yielded; a wrong type throws only when iteration
            // reaches it.
            foreach (T element in source)
            {
                yield return element;
            }
        }
    }
}
