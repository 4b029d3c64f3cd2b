/*
 * A process as the server API reports it; Server.GetProcess searches these by Id.
 */
namespace Lanmeno.Beltaro.Server.Api.Model
{
    public class Process
    {
        public string Id { get; set; }

        public string FolderId { get; set; }

        public string Name { get; set; }

        public string WebQualifiedPath { get; set; }

        public Parameter[] InputParameters { get; set; }

        public Parameter[] OutputParameters { get; set; }
    }
}
