/*
 * Pairs an uploaded form file with free-text comments.
 */
namespace Lanmeno.Beltaro.Server.Core.Models
{
    using Microsoft.AspNetCore.Http;

    public class Upload
    {
        public string Comments { get; set; }

        public IFormFile File { get; set; }
    }
}
