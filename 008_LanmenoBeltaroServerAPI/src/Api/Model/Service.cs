/*
 * A service in the server API. For a stopped solution, only Id, Name and an empty Events array are
 * filled.
 */
namespace Lanmeno.Beltaro.Server.Api.Model
{
    public class Service
    {
        public string Id { get; set; }

        public string FolderId { get; set; }

        public string Name { get; set; }

        public string WebQualifiedPath { get; set; }

        public string ProviderName { get; set; }

        public bool IsActive { get; set; }

        public bool IsRunning { get; set; }

        public string ErrorMessage { get; set; }

        public Event[] Events { get; set; }
    }
}
