using Microsoft.AspNetCore.Builder;

namespace Lanmeno.Beltaro.Server.Core.Middleware
{
    /// <summary>
    /// Compresses responses (gzip or Brotli, as the client accepts) with ASP.NET Core's response
    /// compression; Startup registers its services with AddResponseCompression.
    /// </summary>
    public static class CompressionExtensions
    {
        public static IApplicationBuilder UseCompression(this IApplicationBuilder app)
        {
            return app.UseResponseCompression();
        }
    }
}
