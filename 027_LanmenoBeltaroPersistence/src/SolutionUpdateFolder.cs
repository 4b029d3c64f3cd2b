using System.IO;


namespace Lanmeno.Beltaro.Persistence
{
	/// <summary>
	/// Represents a temporary folder for applying updates to a solution.
	/// </summary>
	/// <remarks>While files can be updated directly at their final destination, using a separate
	/// update folder has some advantages, namely: 1) the solution can be left unchanged if an
	/// error occurs when applying the updates (allowing for a simple rollback mechanism); and
	/// 2) multiple changes can be merged before being applied to the solution.
	/// <para>The <see cref="UpdateFolderPath"/> property should be used to obtain the path to the
	/// update folder, and the <see cref="Delete"/> method should be used to clean up the temporary
	/// folder after any files are copied from it.</para></remarks>
	internal sealed class SolutionUpdateFolder
	{

		private readonly DirectoryInfo solutionFolder;
		private readonly DirectoryInfo updateFolder;


		/// <summary>
		/// Creates a new <see cref="SolutionUpdateFolder"/> object.
		/// </summary>
		/// <param name="solutionFolderPath">The path to the solution folder.</param>
		public SolutionUpdateFolder(string solutionFolderPath)
		{
			solutionFolder = new DirectoryInfo(solutionFolderPath);
			// The path is fixed, so every instance for the same solution shares one folder, and
			// Prepare on one wipes the other's work.
			updateFolder = new DirectoryInfo(Path.Combine(solutionFolder.FullName, ".updating"));
		}


		/// <summary>
		/// Gets the path to the update folder.
		/// </summary>
		public string UpdateFolderPath => updateFolder.FullName;


		/// <summary>
		/// Prepares the update folder inside the given solution folder.
		/// </summary>
		public void Prepare()
		{
			// Clean any old update folder that is still there.
			if (updateFolder.Exists)
			{
				// Recursive, so leftovers from a run that never reached Delete don't mix with
				// fresh copies.
				updateFolder.Delete(true);
			}

			// Create the update folder.
			updateFolder.Create();
			// Assigning replaces every existing attribute rather than adding Hidden to them.
			updateFolder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

			// Copy all solution files to the update folder.
			var fileCopier = new FileCopier(solutionFolder, updateFolder);
			foreach (FileInfo file in SolutionFileQuery.GetSolutionFiles(solutionFolder))
			{
				fileCopier.Copy(file);
			}
		}


		/// <summary>
		/// Deletes the update folder.
		/// </summary>
		public void Delete()
		{
			// Throws DirectoryNotFoundException if Prepare never ran or the folder is already
			// gone.
			updateFolder.Delete(true);
		}

	}

}
