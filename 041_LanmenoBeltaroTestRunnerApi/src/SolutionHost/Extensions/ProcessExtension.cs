/*
 * Builds Process models from descriptors, sorted by name, and answers path questions about a
 * process by handing its parent folder to FolderExtension. A process with a blank FolderId sits at
 * the solution root, so its qualified path is its bare name and it has no root folder.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;
using ProcessDescriptor = Lanmeno.Beltaro.Runtime.Api.SolutionMetadata.ProcessDescriptor;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions;

internal static class ProcessExtension
{
    internal static string GetQualifiedPath(this Model.Process process, Model.Solution solution)
    {
        if (String.IsNullOrWhiteSpace(process.FolderId))
        {
            return process.Name;
        }

        var folder = solution.Folders.First((folder) => folder.Id == process.FolderId);

        // For example, process P in folder B under root A gives A, B and P joined by
        // QualifiedPath.delimiter.
        return folder.GetQualifiedPath(solution) + QualifiedPath.delimiter + process.Name;
    }

    internal static Model.Folder GetRootFolder(this Model.Process process, Model.Solution solution)
    {
        if (String.IsNullOrWhiteSpace(process.FolderId))
        {
            // A root-level process has no folder to report, so the result is null.
            return null;
        }

        var folder = solution.Folders.First((folder) => folder.Id == process.FolderId);

        return folder.GetRootFolder(solution);
    }

    internal static Model.Process[] Create(this ProcessDescriptor[] processes)
    {
        return processes.Select
        (
            (process) => new Model.Process
            {
                Id = process.Id,
                FolderId = process.FolderId,
                Name = process.Name,
                WebQualifiedPath = process.WebQualifiedPath,
                InputParameters = ParameterExtension.Create(process.InputParameters),
                OutputParameters = ParameterExtension.Create(process.OutputParameters),
                ProcessType = process.ProcessType
            }
        ).OrderBy((process) => process.Name).ToArray();
    }

    internal static Model.Parameter FindInputParameter(this Model.Process process, string parameterName)
    {
        // Matching ignores case under the invariant culture, so Amount and AMOUNT find the same
        // parameter, and the first match wins; absence throws rather than returning null.
        var inputParameter = process.InputParameters.FirstOrDefault((inputParameter) => inputParameter.Name.Equals(parameterName, StringComparison.InvariantCultureIgnoreCase));

        if (inputParameter is null)
        {
            throw new Exception($"Could not locate input parameter [{parameterName}] in process [{process.Name}].");
        }

        return inputParameter;
    }
}
