/*
 * Solution update 5 installs no packages and rewrites process reference type names in function
 * definition files. It recurses through folders of type 'folder' and, at each level, loads as JSON
 * the 'function' files in function folders and in the event folders of service folders.
 * Assembly-qualified names of the two process reference types become short persisted names, and a
 * file is written back only if something changed.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update05;

internal class Update : IUpdate
{
    public int Version => 5;

    public PackageUpdate[] PackageUpdates => Array.Empty<PackageUpdate>();

    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
        FixProcessReferenceTypes(solution);
    }

    private void FixProcessReferenceTypes(SolutionItemFolder itemContainer)
    {
        // Subfolders are handled first, so every nesting depth of 'folder' items is reached.
        foreach (var subFolder in itemContainer.GetFolders().Where(f => f.ItemType == "folder"))
        {
            FixProcessReferenceTypes(subFolder);
        }

        var items =
            itemContainer.GetFolders().Where(f => f.ItemType == "function")
            .Concat(itemContainer.GetFolders().Where(f => f.ItemType == "service").SelectMany(f => f.GetFolders().Where(c => c.ItemType == "event")))
            .SelectMany(f => f.GetFiles().Where(c => c.ItemType == "function"));

        foreach (var item in items)
        {
            var json = item.GetContent();

            var changesMade = false;

            foreach (var property in json["Properties"].AsArray())
            {
                var type = property["Type"].GetValue<string>();

                // The 'Compiled:' prefix is kept and only the rest is replaced, e.g.
                // 'Compiled:Lanmeno.Beltaro.Domain.ProcessReference, Lanmeno.Beltaro.Domain, …'
                // becomes 'Compiled:Beltaro.ProcessReference'.
                if (type.StartsWith("Compiled:") && TryFix(type.Substring("Compiled:".Length), out var newType))
                {
                    property["Type"] = "Compiled:" + newType;
                    changesMade = true;
                }

                // ValueType may be absent; the null-conditional turns that into null and the check
                // is skipped.
                var valueType = property["ValueType"]?.GetValue<string>();

                if (valueType != null && TryFix(valueType, out var newValueType))
                {
                    property["ValueType"] = newValueType;
                    changesMade = true;
                }
            }

            if (changesMade)
            {
                item.SetContent(json);
            }
        }
    }

    internal static bool TryFix(string assemblyQualifiedName, out string persistedName)
    {
        // Matching stops after the assembly name and comma, so any version or key token that
        // follows is accepted.
        if (assemblyQualifiedName.StartsWith("Lanmeno.Beltaro.Interfaces.StandardComponent.IProcessReference, Lanmeno.Beltaro.Interfaces.StandardComponent, "))
        {
            persistedName = "Beltaro.IProcessReference";
            return true;
        }

        if (assemblyQualifiedName.StartsWith("Lanmeno.Beltaro.Domain.ProcessReference, Lanmeno.Beltaro.Domain, "))
        {
            persistedName = "Beltaro.ProcessReference";
            return true;
        }

        persistedName = null;
        return false;
    }
}
