using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.SolutionUpdate.Update04;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate
{
	/// <summary>
	/// Manages updating the solution files from older to newer versions.
	/// </summary>
	internal sealed class SolutionUpdater
	{
		#region Fields and Constructors

		private readonly IUpdate[] updates;
		private static SolutionUpdater instance;

		private SolutionUpdater()
		{
			// Creates every type in this assembly that implements IUpdate through its public
			// parameterless constructor, then sorts by Version so steps run oldest first.
			updates = System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
				.Where(t => t.GetInterfaces().Contains(typeof(IUpdate))).Select(t => (IUpdate)Activator.CreateInstance(t))
				.OrderBy(u => u.Version).ToArray();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the singleton instance of <see cref="SolutionUpdater"/>.
		/// </summary>
		public static SolutionUpdater Instance => instance ??= new SolutionUpdater();

		/// <summary>
		/// Returns the current solution version, which is the version of the latest available <see cref="IUpdate"/> implementor.
		/// </summary>
		public int CurrentSolutionVersion => updates.Last().Version;

		#endregion

		#region Methods

		/// <summary>
		/// Updates the specified <paramref name="solutionPackageInfo"/> to the latest <see cref="SolutionPackageInfo"/> format.
		/// </summary>
		/// <param name="solutionVersion">The <see cref="SolutionPackageInfo"/> format version of the specified <paramref name="solutionPackageInfo"/>.</param>
		/// <param name="solutionPackageInfo">The <see cref="SolutionPackageInfo"/> to update.</param>
		/// <param name="context">Contains information about the Beltaro version and extensions.</param>
		/// <returns>The updated <see cref="SolutionPackageInfo"/>.</returns>
		public SolutionPackageInfo UpdateSolutionPackageInfo(int solutionVersion, SolutionPackageInfo solutionPackageInfo, IApplicationContext context)
		{
			var updates = GetFilteredUpdates(solutionVersion);
			foreach (var update in updates)
			{
				// Each step receives the previous step's result, so the ascending order matters.
				solutionPackageInfo = update.UpdateSolutionPackageInfo(solutionPackageInfo, context);
			}
			// When no newer step exists, the input comes back unchanged.
			return solutionPackageInfo;
		}

		/// <summary>
		/// Updates the solution files in the specified <paramref name="solutionFolderPath"/> to the latest solution format.
		/// </summary>
		/// <param name="solutionVersion">The version the solution is in.</param>
		/// <param name="solutionFolderPath">The full path of the folder containing the solution files, if any.</param>
		/// <param name="typeResolver">Used to resolve invocation targets.</param>
		/// <param name="progress">Used to report on the update progress.</param>
		/// <param name="cancellationToken">Used to observe cancellation requests.</param>
		public async Task UpdateSolutionAsync(int solutionVersion, string solutionFolderPath, ITypeResolver typeResolver, IProgress<string> progress, CancellationToken cancellationToken)
		{
			// Every step works on the same folder instance.
			var solutionItemFolder = new SolutionItemFolder(new System.IO.DirectoryInfo(solutionFolderPath));
			foreach (var update in GetFilteredUpdates(solutionVersion))
			{
				progress?.Report($"Updating solution to version {update.Version}");
				// The token is only checked before a step starts, so a running step is not
				// interrupted.
				await Task.Run(() => update.UpdateSolution(solutionItemFolder, typeResolver), cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Only steps newer than the saved version run, because a step with an equal version is
		/// already applied; a solution at version 3 with steps 1 to 5 runs 4 and then 5.
		/// </summary>
		internal IEnumerable<IUpdate> GetFilteredUpdates(int solutionVersion) => updates.Where(u => u.Version > solutionVersion);

		#endregion
	}
}
