using System;

namespace Lanmeno.Beltaro.Beltaro5.Loader.Context
{
    /// <summary>
    /// The loader's application state: the designer's data folders, versions and settings, which
    /// hold the previous version's plugin feed. Nothing is held open, so disposing releases nothing.
    /// </summary>
    internal sealed class ApplicationContext : Installation.ApplicationContext, IDisposable
    {
        public ApplicationContext() : base("Designer", null)
        {
        }

        public void Dispose()
        {
        }
    }
}
