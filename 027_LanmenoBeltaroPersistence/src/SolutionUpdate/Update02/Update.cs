namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update02;

using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Updates a solution that has models from version 5.7.11 or earlier.
/// </summary>
internal class Update : IUpdate
{
   public int Version => 2;
   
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

      void UpdateServiceProperties(SolutionItemFolder serviceFolder)
      {
         var propertiesFile = serviceFolder.GetFile(serviceFolder.Name, "properties");
         var properties = propertiesFile.GetContent();
         
         // Change "Id" to "PluginId" within the "Events" array of the "ServiceData"
         // property of the service properties file.
         // "Key" is also changed to "PluginId".
         foreach (var evt in properties!["ServiceData"]!["Events"]!.AsArray().Select(t => t.AsObject()))
         {
            // Events that already use "PluginId" are left unchanged, so a second run is harmless.
            // Even so, the file is always written back.
            if (evt.ContainsKey("Id"))
            {
               var propertyValue = evt["Id"]!.GetValue<string>();
               
               // The old key is removed before the new one is added. JsonObject.Add throws if the
               // key already exists, so an event that has both "Id" and "PluginId" fails here.
               evt.Remove("Id");
               evt.Add("PluginId", propertyValue);
            }
         }
         
         propertiesFile.SetContent(properties);
      }
         
      void UpdateEventProperties(SolutionItemFolder eventFolder)
      {
         var propertiesFile = eventFolder.GetFile(eventFolder.Name, "properties");
         var properties = propertiesFile.GetContent()!.AsObject();
         
         // Event properties get the same rename, from "Key" to "PluginId". The file is saved only
         // when the key was present.
         if (properties.ContainsKey("Key"))
         {
            var propertyValue = properties["Key"]!.GetValue<string>();

            properties.Remove("Key");
            properties.Add("PluginId", propertyValue);
            propertiesFile.SetContent(properties);
         }
      }
      
      // Find service folders and process all properties, as well as their event folders.
      foreach (var folder in itemContainer.GetFolders().Where(i => i.ItemType == "service"))
      {
         UpdateServiceProperties(folder);
      
         foreach (var eventFolder in folder.GetFolders().Where(i => i.ItemType == "event"))
            UpdateEventProperties(eventFolder);
      }
   }
}
