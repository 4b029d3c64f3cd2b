namespace Lanmeno.Beltaro.Persistence.Updater
{
    using System;
    using System.Threading.Tasks;
    using Installation;

    ///<summary>
    /// Migration command used to update a beltaro file from one version to the next.
    ///</summary>
    interface IVersionUpdater
    {
        /// <summary>
        /// Handles updating the <see cref="IBeltaroFile"/> from one version to the next.
        /// </summary>
        void Update(IBeltaroFile beltaroFile, IApplicationContext context);
    }

    /// <summary>
    /// Migration command used to update a beltaro file from one version to the next with async capabilities.
    /// </summary>
    interface IAsyncVersionUpdater
    {
        /// <summary>
        /// Handles updating the <see cref="SqlBeltaroFile"/> from one version to the next asynchronously.
        /// </summary>
        Task Update(IBeltaroFile beltaroFile, IApplicationContext context, IProgress<string> progress);
    }
}
