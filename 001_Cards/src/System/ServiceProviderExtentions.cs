/*
 * Typed GetService wrapper that casts the untyped lookup result to T.
 */
using System;

namespace System
{
    public static class ServiceProviderExtentions
    {
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            return (T)serviceProvider.GetService(typeof(T));
        }
    }
}
