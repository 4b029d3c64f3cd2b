/*
 * Serves the app's host page by reading an HTML template embedded in this assembly, filling in the
 * signed-in user's name, authorization token and analytics setting, and returning it as UTF-8
 * HTML.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Lanmeno.Beltaro.Server.API;
using Lanmeno.Beltaro.Server.Core.Models;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
	public class AureliaController : AuthenticatedBaseController
	{
		public AureliaController(Server.API.Server server, ApplicationUser applicationUser)
			: base(server, applicationUser)
		{
		}
		
		[HttpGet]
		public FileResult Index()
		{
			var assembly = Assembly.GetExecutingAssembly();
			// The resource name is the entry type's namespace plus "index.html"; for example,
			// namespace "A.B" gives "A.B.index.html".
			var resourceName = String.Format("{0}.index.html", assembly.EntryPoint.DeclaringType.Namespace);
			string source;
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			using (StreamReader reader = new StreamReader(stream))
				source = reader.ReadToEnd();
			// The template is a format string with {0} as user name, {1} as token and {2} as the
			// analytics flag, so any literal braces in the HTML must be doubled or String.Format
			// throws a FormatException.
			source = String.Format(
				source, 
				ApplicationUser.User.UserName, 
				ApplicationUser.AuthorizationToken,
				Installation.Settings.Instance.SendAnalytics);
			return new FileContentResult(System.Text.Encoding.UTF8.GetBytes(source), "text/html");
		}
	}
}
