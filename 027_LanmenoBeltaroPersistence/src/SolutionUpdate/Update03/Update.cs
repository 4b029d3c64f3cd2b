/*
 * Recursively walks nested folders and gives each service's properties file empty
 * "ServiceFunctions" arrays, both at the top level and inside "ServiceData".
 */
namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update03;

using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Updates a solution that has models from version 5.7.21 or earlier.
/// </summary>
internal class Update : IUpdate
{
   public int Version => 3;
   
   public PackageUpdate[] PackageUpdates => [];
   
   public void UpdateSolution(SolutionItemFolder solution, Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeResolver typeResolver)
   {
      UpdateItemContainer(solution);
   }

   private void UpdateItemContainer(SolutionItemFolder itemContainer)
   {
      // Process folders of this item container.
      foreach (var folder in itemContainer.GetFolders().Where(i => i.ItemType == "folder"))
         UpdateItemContainer(folder);
      
      // Handle services.
      foreach (var folder  in itemContainer.GetFolders().Where(i => i.ItemType == "service"))
      {
         var propertiesFile = folder.GetFile(folder.Name, "properties");
         var properties = propertiesFile.GetContent()!.AsObject();
         
         // Only the top-level key is checked, so a service that already has it keeps its contents
         // and is not rewritten.
         if (!properties.ContainsKey("ServiceFunctions"))
         {
            properties.Add("ServiceFunctions", new JsonArray());
            // This step expects "ServiceData" to exist as an object.
            properties["ServiceData"]!.AsObject().Add("ServiceFunctions", new JsonArray());
            propertiesFile.SetContent(properties);
         }
      }
   }
}
