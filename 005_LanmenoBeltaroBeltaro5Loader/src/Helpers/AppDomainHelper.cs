using System;
using System.Reflection;

namespace Lanmeno.Beltaro.Beltaro5.Loader.Helpers
{
    /// <summary>
    /// Creates the object that reloads the solution file after a plugin update. .NET has no
    /// application domains, so it is created in this process; the updated plugins are loaded by
    /// their own paths.
    /// </summary>
    internal sealed class AppDomainHelper : IDisposable
    {
        public T CreateInstance<T>(params object[] args) =>
            (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        public void Dispose()
        {
        }
    }
}
