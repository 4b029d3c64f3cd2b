using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Beltaro5.Data;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

/// <summary>
/// Upgrade helpers for stored functions: resolves a function's runtime type and rewrites retired
/// file and directory operations into their newer components.
/// </summary>
internal static class FunctionExtensions
{
    /// <summary>
    /// Searches functions, then services, then types, and takes the first descriptor whose type
    /// name matches the mapped component name, so an earlier list wins on a duplicate name. Throws
    /// when nothing matches.
    /// </summary>
    public static Type GetFunctionType(this Function function, global::Lanmeno.Beltaro.Common.Sdk.Manager.PluginManager pluginManager)
    {
        return (pluginManager.Functions.OfType<global::Lanmeno.Beltaro.Common.Sdk.Manager.ItemDescriptor>()
            .Concat(pluginManager.Services)
            .Concat(pluginManager.Types)
            .FirstOrDefault(i => i.Type.FullName == ConversionMaps.GetComponentTypeFullName(function.TypeFullName))
            ?.Type)
                ?? throw new Exception($"Cannot locate an item descriptor for function type \"{function.TypeFullName}\".");
    }

    /// <summary>
    /// Returns true when the function is not obsolete or was rewritten to a newer component.
    /// Returns false for an obsolete function of another type or with an unlisted action, and
    /// leaves it unchanged.
    /// </summary>
    public static bool TryModifyObsoleteFunctionToNewType(this Function function)
    {
        if (!function.IsObsolete)
            return true;

        if (function.TypeFullName == "Lanmeno.Beltaro.Components.File.DirectoryOperations")
        {
            // Throws when there is no "Action" property, because First is used rather than
            // FirstOrDefault.
            PropertyData actionProperty = function.Data.Properties.First(p => p.Id == "Action");

            // components inherited from Beltaro 5 version are prefixed with "Lanmeno.Beltaro.Components.File."
            if (actionProperty.Value.Value.ToString() == "Copy")
            {
                // This component has been updated
                function.TypeFullName = "Lanmeno.Beltaro.Components.File.DirectoryCopy.DirectoryCopyProvider";

                // Replace existing files property is only valid for this component when directory exists is set to "MergeDirectory".
                // When that is not the case we need to strip that property out, otherwise you can have it at the default value
                // of false, which is not valid for the function in that context and causes errors from the compiler.
                PropertyData directoryExistsProperty = function.Data.Properties.First(p => p.Id == "Directory exists");
                // The filter runs before the assignment, so it still reads the old property list,
                // and directoryExistsProperty was captured from that same list.
                function.Data.Properties = function.Data.Properties.Where(p =>
                    p.Id == "Source directory" ||
                    p.Id == "Target directory" ||
                    p.Id == "Directory exists" ||
                    (p.Id == "Replace existing files" && directoryExistsProperty.Value.Value.ToString() == "MergeDirectory")).ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "Move")
            {
                // This component has been updated
                function.TypeFullName = "Lanmeno.Beltaro.Components.File.DirectoryMove.DirectoryMoveProvider";

                // Replace existing files property is only valid for this component when directory exists is set to "MergeDirectory".
                // When that is not the case we need to strip that property out, otherwise you can have it at the default value
                // of false, which is not valid for the function in that context and causes errors from the compiler.
                PropertyData directoryExistsProperty = function.Data.Properties.First(p => p.Id == "Directory exists");
                function.Data.Properties = function.Data.Properties.Where(p =>
                    p.Id == "Source directory" ||
                    p.Id == "Target directory" ||
                    p.Id == "Directory exists" ||
                    (p.Id == "Replace existing files" && directoryExistsProperty.Value.Value.ToString() == "MergeDirectory")).ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "Create")
            {
                // This component has been updated
                function.TypeFullName = "Lanmeno.Beltaro.Components.File.DirectoryCreate.DirectoryCreateProvider";

                // The second id ends in a zero-width space, so it only keeps a property whose id
                // contains that character. A plain "Directory exists" property is dropped.
                function.Data.Properties = function.Data.Properties.Where(p => p.Id == "Directory" || p.Id == "Directory exists\u200B").ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "Delete")
            {
                // This component has been updated
                function.TypeFullName = "Lanmeno.Beltaro.Components.File.DirectoryDelete.DirectoryDeleteProvider";

                // Keeps only the directory path. Every other setting of the old operation is
                // discarded.
                function.Data.Properties = function.Data.Properties.Where(p => p.Id == "Directory").ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "DirectoryExists")
            {
                // This component has been updated
                function.TypeFullName = "Lanmeno.Beltaro.Components.File.DirectoryExists.DirectoryExistsProvider";

                function.Data.Properties = function.Data.Properties.Where(p => p.Id == "Directory").ToArray();

                return true;
            }
        }
        else if (function.TypeFullName == "Lanmeno.Beltaro.Components.File.FileOperations")
        {
            // Throws when there is no "Action" property, as in the directory branch.
            PropertyData actionProperty = function.Data.Properties.First(p => p.Id == "Action");

            // components inherited from Beltaro 5 version are prefixed with "Lanmeno.Beltaro.Components.File."
            if (actionProperty.Value.Value.ToString() == "Copy")
            {
                // This component has been updated

                function.TypeFullName = "Lanmeno.Beltaro.Components.File.FileCopy.FileCopyProvider";

                // Only one destination property is kept. When "Keep file name" is true the folder
                // path is kept, otherwise the file path. bool.Parse throws unless the stored value
                // is "True" or "False" (case-insensitive). First throws when the property is
                // missing.
                string destinationPropertyName = bool.Parse(function.Data.Properties.First(p => p.Id == "Keep file name").Value.Value.ToString()) ? "Dest. folder path" : "Dest. file path";
                function.Data.Properties = function.Data.Properties.Where(
                    p => p.Id == "Source file path" || p.Id == "Keep file name" || p.Id == destinationPropertyName || p.Id == "File exists").ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "CreateTempFile")
            {
                // This component has been updated

                function.TypeFullName = "Lanmeno.Beltaro.Components.File.CreateTempFile.FileExists.CreateTempFileProvider";

                // The new component takes no settings, so every old property is removed.
                function.Data.Properties = Array.Empty<PropertyData>();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "Delete")
            {
                // This component has been updated

                function.TypeFullName = "Lanmeno.Beltaro.Components.File.FileDelete.FileDeleteProvider";

                function.Data.Properties = function.Data.Properties.Where(p => p.Id == "Source file path").ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "FileExists")
            {
                // This component has been updated

                function.TypeFullName = "Lanmeno.Beltaro.Components.File.FileExists.FileExistsProvider";

                function.Data.Properties = function.Data.Properties.Where(p => p.Id == "Source file path").ToArray();

                return true;
            }
            if (actionProperty.Value.Value.ToString() == "Move")
            {
                // This component has been updated

                function.TypeFullName = "Lanmeno.Beltaro.Components.File.FileMove.FileMoveProvider";

                // Same destination choice as the Copy branch. For example, "Keep file name" =
                // "False" keeps "Dest. file path" and drops "Dest. folder path".
                string destinationPropertyName = bool.Parse(function.Data.Properties.First(p => p.Id == "Keep file name").Value.Value.ToString()) ? "Dest. folder path" : "Dest. file path";
                function.Data.Properties = function.Data.Properties.Where(
                    p => p.Id == "Source file path" || p.Id == "Keep file name" || p.Id == destinationPropertyName || p.Id == "File exists").ToArray();

                return true;
            }
        }

        // Reached for an obsolete function whose type or action has no mapping above.
        return false;
    }
}
