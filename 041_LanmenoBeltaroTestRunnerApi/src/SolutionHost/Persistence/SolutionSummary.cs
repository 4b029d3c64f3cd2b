using System.Text.Json;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Persistence.ServerSupport;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence;

/// <summary>
/// Contains summary information about a solution, as found in its solution folder.
/// </summary>
public sealed class SolutionSummary
{
	private static readonly string solutionExtension = $".{Names.solution}";
	private static readonly string folderExtension = $".{Names.folder}";
	private readonly string solutionDirectory;
	private readonly Lazy<PersistenceService[]> services;
	private readonly Lazy<PersistenceSetting[]> settings;
	private readonly Lazy<string> solutionName;
	private readonly Lazy<string> solutionFilePath;

	/// <summary>
	/// Initializes a new instance of the <see cref="T:Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence.SolutionSummary" /> class.
	/// </summary>
	/// <param name="solutionDirectory">The solution folder.</param>
	public SolutionSummary(string solutionDirectory)
	{
		this.solutionDirectory = solutionDirectory;
		solutionName = new Lazy<string>(GetSolutionName);
		solutionFilePath = new Lazy<string>(GetSolutionFilePath);
		services = new Lazy<PersistenceService[]>(GetServices);
		// Unlike the other fields, the settings are read here in the constructor, not on first
		// access.
		settings = new Lazy<PersistenceSetting[]>(Persistence.Settings.Get(this.solutionDirectory));
	}

	/// <summary>
	/// Gets the name of the solution.
	/// </summary>
	public string SolutionName => solutionName.Value;

	/// <summary>
	/// Gets the path and file name of the solution file.
	/// </summary>
	public string SolutionFilePath => solutionFilePath.Value;

	/// <summary>
	/// Gets an array of <see cref="T:Lanmeno.Beltaro.Persistence.ServerSupport.PersistenceService" /> objects found in the solution folder.
	/// </summary>
	public PersistenceService[] Services => services.Value;

	/// <summary>
	/// Gets an array of <see cref="T:Lanmeno.Beltaro.Persistence.ServerSupport.PersistenceSetting" /> objects found in the solution folder.
	/// </summary>
	public PersistenceSetting[] Settings => settings.Value;

	/// <summary>
	/// Gets the path and filename of the solution file within the given solution folder.
	/// </summary>
	/// <param name="solutionDirectory">The solution folder.</param>
	/// <returns>The path and filename of the solution file.</returns>
	/// <exception cref="T:System.Exception">Thrown if no solution file is found, or if more than 1 is found.</exception>
	public static string GetSolutionFilePath(string solutionDirectory)
	{
		// Searches subfolders too, so a solution file nested anywhere in the folder counts toward
		// the exactly-one rule.
		var solutionFilePaths = GetEntriesFromSolutionFolder(solutionDirectory, $"*{solutionExtension}");
		if (solutionFilePaths.Count() == 0)
		{
			throw new Exception($"No solution file was found in the solution folder {solutionDirectory}.");
		}

		if (solutionFilePaths.Count() > 1)
		{
			throw new Exception($"More than 1 solution file was found in the solution folder {solutionDirectory}.");
		}

		return solutionFilePaths.ElementAt(0);
	}

	/// <summary>
	/// Finds file system entries in the solution folder that match a specified pattern.
	/// </summary>
	/// <param name="solutionDirectory">The solution folder.</param>
	/// <param name="searchPattern">The pattern to match.</param>
	/// <returns>An enumerable of file system entries that match the pattern.</returns>
	internal static IEnumerable<string> GetEntriesFromSolutionFolder(string solutionDirectory, string searchPattern) =>
		Directory.EnumerateFileSystemEntries(solutionDirectory, searchPattern, SearchOption.AllDirectories);

	private string GetSolutionName() =>
		Path.GetFileNameWithoutExtension(GetSolutionFilePath());

	private string GetSolutionFilePath() => GetSolutionFilePath(solutionDirectory);

	private PersistenceService[] GetServices()
	{
		// Matches "X.service/X.properties" with either separator, where the file name must repeat
		// the folder name, e.g. "Api.service/Api.properties".
		var filePathPattern = $"(.+)\\.{Names.service}[/\\\\]\\1\\.{Names.properties}$";

		return GetEntriesFromSolutionFolder(solutionDirectory, "*")
			.Where(entry => Regex.IsMatch(entry, filePathPattern))
			.Select(servicePropertiesFilePath => ParseService(servicePropertiesFilePath))
			.ToArray();
	}

	private static PersistenceService ParseService(string servicePropertiesFilePath)
	{
		var element = Json.Get(servicePropertiesFilePath);

		var id = ParseServiceId(element);
		var name = ParseServiceName(servicePropertiesFilePath, element);

		return new PersistenceService(id, name);
	}

	private static string ParseServiceId(JsonElement element)
	{
		return Json.GetProperty<string>(nameof(PersistenceService.Id), element);
	}

	private static string ParseServiceName(string servicePropertiesFilePath, JsonElement element)
	{
		// Splits on either '/' or '\' separators to find the folder parts.
		var folderExtensionNames = servicePropertiesFilePath
			.Split('/', '\\')
			.Where(part => part.EndsWith(folderExtension))
			.Select(part => part.Replace(folderExtension, string.Empty));

		var elementName = Json.GetProperty<string>(nameof(PersistenceService.Name), element);
		var namesParts = folderExtensionNames.Append(elementName);

		// Example: ".../Shop.folder/Orders.folder/..." with Name "Api" gives "Shop.Orders.Api".
		return string.Join('.', namesParts);
	}
}
