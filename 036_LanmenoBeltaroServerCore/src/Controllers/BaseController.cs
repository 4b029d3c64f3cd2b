using Microsoft.AspNetCore.Mvc;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    /// <summary>
    /// Base of the API controllers: gives them the Beltaro server they act on.
    /// </summary>
    public abstract class BaseController : Controller
    {
        protected BaseController(Api.Server server)
        {
            BeltaroServer = server;
        }

        protected Api.Server BeltaroServer { get; }
    }
}
