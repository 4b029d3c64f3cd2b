/*
 * A solution folder as the server API reports it.
 */
namespace Lanmeno.Beltaro.Server.Api.Model
{
    public class Folder
    {
        public string Id { get; set; }

        public string FolderId { get; set; }

        public string Name { get; set; }
    }
}
