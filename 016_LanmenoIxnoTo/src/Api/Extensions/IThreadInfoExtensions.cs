/*
 * Tests, with an as-cast, whether a thread info is also a service thread info, and returns the
 * cast result through the out parameter.
 */
using System.Diagnostics.CodeAnalysis;
using Lanmeno.IxnoTo.Api.Debug;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    public static class IThreadInfoExtensions
    {
        public static bool IsService(this IThreadInfo thread, [NotNullWhen(returnValue: true)] out IServiceThreadInfo? serviceThreadInfo)
        {
            serviceThreadInfo = thread as IServiceThreadInfo;
            return serviceThreadInfo != null;
        }
    }
}
