/*
 * Serves a file from disk and deletes it once the response has been written.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace Lanmeno.Beltaro.Server.Core.Helpers
{
    public class DeletablePhysicalFileResult : PhysicalFileResult
    {
        public DeletablePhysicalFileResult(string fileName, string contentType)
            : base(fileName, contentType)
        {
        }

        public override Task ExecuteResultAsync(ActionContext context)
        {
            // ContinueWith without options runs whether the send succeeded or faulted, so the file
            // is deleted in both cases.
            return base.ExecuteResultAsync(context).ContinueWith(task =>
            {
                File.Delete(this.FileName);
            });
        }
    }
}
