/*
 * Builds Folder models from descriptors and resolves folder hierarchies by following each FolderId
 * up through solution.Folders until a folder with a blank FolderId is reached. GetQualifiedPath
 * joins the names on that chain with QualifiedPath.delimiter, GetRootFolder returns the chain's
 * top, and the process and service extensions build on both.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions;

internal static class FolderExtension
{
    internal static string GetQualifiedPath(this Folder folder, Solution solution)
    {
        var qualifiedPath = folder.Name;
        var currentFolder = folder;

        // A null, empty or whitespace FolderId marks a root; each pass prepends one parent name,
        // so C under B under root A yields A, B and C joined by the delimiter.
        while (!String.IsNullOrWhiteSpace(currentFolder.FolderId))
        {
            var parentFolder = solution.Folders.FirstOrDefault((solutionFolder) => solutionFolder.Id == currentFolder.FolderId);
            qualifiedPath = parentFolder.Name + QualifiedPath.delimiter + qualifiedPath;
            currentFolder = parentFolder;
        }

        return qualifiedPath;
    }

    internal static Folder GetRootFolder(this Folder folder, Solution solution)
    {
        if (String.IsNullOrWhiteSpace(folder.FolderId))
        {
            return folder;
        }

        // First throws if no folder in solution.Folders has the parent id.
        return GetRootFolder(solution.Folders.First((solutionFolder) => solutionFolder.Id == folder.FolderId), solution);
    }

    internal static Folder[] Create(this FolderDescriptor[] folderDescriptors, TestProjectDescriptor testProjectDescriptor)
    {
        var folders = (folderDescriptors.Select
        (
            (folder) => new Model.Folder
            {
                Id = folder.Id,
                FolderId = folder.FolderId,
                Name = folder.Name,
                IsTestProject = false
            }
        ).OrderBy((folder) => folder.Name)).ToList();

        // The test project folder, when given, is appended after the name-sorted folders rather
        // than sorted among them.
        if (testProjectDescriptor is not null)
        {
            var testProjectFolder = new Model.Folder
            {
                Id = testProjectDescriptor.Id,
                FolderId = testProjectDescriptor.FolderId,
                Name = testProjectDescriptor.Name,
                IsTestProject = true
            };

            folders.Add(testProjectFolder);
        }

        return folders.ToArray();
    }
}
