/*
 * Exposes server processes as HTTP endpoints: Execute matches the request path against every
 * process in every solution and project, checks that the process is exposed, and gathers
 * credentials and the wait flag from the Authorization header or the query string or form. It then
 * logs in, reads the process inputs, runs the process and returns a JSON ServiceResponse. Any
 * exception is caught and returned as JSON with Success set to false.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Server.API;
using System.Security.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Lanmeno.Beltaro.Server.Security;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    public class WebServiceController : BaseController
    {
        /// <summary>
        /// These names are reserved in the query or form, so a process input with the same name
        /// must be sent with a "Process_" prefix (see GetParameterLookupName).
        /// </summary>
        const string WaitToFinishName = "waittofinish";
        const string UserName = "user";
        const string PasswordName = "password";

        public WebServiceController(Lanmeno.Beltaro.Server.API.Server server) : base(server) { }

        public IActionResult Execute()
        {
            var response = new ServiceResponse();
            var statusCode = HttpStatusCode.OK;
            var executeValues = new Dictionary<string, object>();
            
            try
            {
                // For example, "/sales/import" becomes "sales/import", which is compared with
                // WebQualifiedPath using case-sensitive string equality.
                var webQualifiedPath = Request.Path.Value.TrimStart('/');
                // Flattens solutions into projects and then into processes; if several processes
                // share a path, the first one found wins.
                var matchingProcess = BeltaroServer.Solutions
                                                .SelectMany(solution => solution.Projects, (solution, project) => new { solution, project })
                                                .SelectMany(d => d.project.Processes, (d, process) => new { d, process })
                                                .Where(d => d.process.WebQualifiedPath == webQualifiedPath)
                                                .Select(d => new { Process = d.process, SolutionName = d.d.solution.Name })
                                                .FirstOrDefault();

                if (matchingProcess == null)
                    throw new Exception($"Cannot locate a valid process from path [{webQualifiedPath}].");

                if (!matchingProcess.Process.ExposeAsWebService)
                    throw new Exception($"Process [{matchingProcess.Process.Name}] is not exposed as a web service and cannot be called remotely.");

                // If a required value is missing, this throws; that message is collected in the
                // catch block below.
                GetProcessExecuteValues(Request, executeValues);
                // Both keys are present here, because GetProcessExecuteValues throws when either
                // one cannot be found.
                var user = BeltaroServer.Login((string)executeValues[UserName], (string)executeValues[PasswordName]);

                if (user == null)
                    throw new Exception($"Invalid username or password specified.");
                
                // The wait flag is optional and defaults to false.
                var waitToFinish = executeValues.ContainsKey(WaitToFinishName) && (bool)executeValues[WaitToFinishName];
                var expectedProcessParameters = BeltaroServer.GetProcessDataInParameters(matchingProcess.SolutionName, matchingProcess.Process.Id);
                var dataInValues = GetDataInValues(Request, expectedProcessParameters);
                IDictionary<string, object> outputValues = BeltaroServer.ExecuteProcess(matchingProcess.SolutionName, matchingProcess.Process.Id, dataInValues, waitToFinish, user);

                response.Success = true;
                if (!waitToFinish)
                    response.Message = $"Return values are only populated when {WaitToFinishName} is set to true";
                else
                    response.Values = outputValues;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.Message = ExceptionHelpers.ExtractAllExceptionText(ex);
                if (!executeValues.ContainsKey(UserName) || !executeValues.ContainsKey(PasswordName))
                    statusCode = HttpStatusCode.Unauthorized;
            }
            var jsonResult = Json(response);
            jsonResult.StatusCode = (int)statusCode;
            return jsonResult;
        }

        /// <summary>
        /// Gets key-value pairs of the required parameters to run a process. Parameters are expected in either the URL or
        /// form post.
        /// </summary>
        private static void GetProcessExecuteValues(HttpRequest request, Dictionary<string, object> executeValues)
        {            
            if (TryExtractCredentialsFromHeader(request, out string username, out string password))
            {
                // Username and password were present in Authorization header so add these to the list of required values.
                executeValues.Add(UserName, username);
                executeValues.Add(PasswordName, password);
            }

            // The variable is dynamic so that the same string indexer works on both the query
            // collection and the form collection.
            dynamic inputContainer = request.Method == "GET" ? (object)request.Query : request.Form;
            var errorMessage = string.Empty;

            // Errors are appended to one message instead of being thrown, so every missing or bad
            // value is reported together.
            GetParameter<bool>(inputContainer, WaitToFinishName, false, executeValues, ref errorMessage);
            GetParameter<string>(inputContainer, UserName, !executeValues.ContainsKey(UserName), executeValues, ref errorMessage);
            GetParameter<string>(inputContainer, PasswordName, !executeValues.ContainsKey(PasswordName), executeValues, ref errorMessage);

            if (errorMessage.Length > 0)
                throw new Exception(errorMessage);
        }

        /// <summary>
        /// Reads only the first value for the name, trimmed, and converts it to T; an absent or
        /// whitespace-only value counts as missing, and any error is appended to errorMessage
        /// rather than thrown.
        /// </summary>
        private static void GetParameter<T>(dynamic inputContainer, string parameterName, bool required, Dictionary<string, object> requiredValues, ref string errorMessage)
        {
            try
            {
                StringValues parameterValues = inputContainer[parameterName];
                // For example, "?user=%20%20" is treated as if user were not sent at all.
                if (parameterValues.Count == 0 || string.IsNullOrEmpty(parameterValues.First().Trim()))
                {
                    if (required)
                        throw new Exception($"[{parameterName}] is required.");
                }
                else
                {
                    var valueString = parameterValues.First().Trim();
                    requiredValues[parameterName] = ConvertToType<T>(parameterName, valueString);
                }
            }
            catch (Exception ex)
            {
                errorMessage += ex.Message;
            }
        }

        private static object ConvertToType<T>(string parameterName, string value)
        {
            try
            {
                // For bool, this parses "true" or "False" case-insensitively; a value such as "1"
                // fails and produces the message below.
                return Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                throw new Exception($"Cannot convert [{parameterName}] value [{value}] to type [{typeof(T).Name}].");
            }
        }

        /// <summary>
        /// Reads the process input values from the query string for GET requests, otherwise from the posted form.
        /// </summary>
        private static IDictionary<string, string> GetDataInValues(HttpRequest request, IEnumerable<RemoteParameter> expectedParameters)
        {
            var dataInValues = new Dictionary<string, string>();

            // When the process takes no inputs, the request body is never read.
            if (!expectedParameters.Any())
                return dataInValues;
            
            dynamic inputContainer = request.Method == "GET" ? (object)request.Query : request.Form;

            foreach (RemoteParameter parameter in expectedParameters)
            {
                // For example, a process parameter named "User" is looked up as "Process_User",
                // because the reserved-name check ignores case.
                var parameterLookupName = GetParameterLookupName(parameter.Name);
                StringValues parameterValues = inputContainer[parameterLookupName];
                // A parameter is passed only if it has exactly one value; it is skipped if absent
                // or repeated (as in "?a=1&a=2"), and, unlike the execute values, it is not
                // trimmed.
                if (parameterValues.Count == 1)
                    dataInValues[parameter.Name] = parameterValues.First();
            }

            return dataInValues;
        }

        private static string GetParameterLookupName(string parameterName)
        {
            return IsReservedParameterName(parameterName) ? $"Process_{parameterName}" : parameterName;            
        }

        private static bool IsReservedParameterName(string name)
        {
            var reservedNames = new string[] { WaitToFinishName, UserName, PasswordName };
            return reservedNames.Contains(name, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// If the Authorization header contains a Basic token, return the username and password from that otherwise return false.
        /// </summary>
        private static bool TryExtractCredentialsFromHeader(HttpRequest request, out string username, out string password)
        {
            username = string.Empty;
            password = string.Empty;
            
            var authHeaders = request.Headers["Authorization"];

            // Zero or several Authorization headers both return false, so the credentials must
            // then come from the query or form.
            if (authHeaders.Count != 1)
                return false;

            var authHeader = authHeaders.First();

            const string basicSyntax = "Basic";
            // The check is case-sensitive, so "Bearer ..." or "basic ..." falls back to the query
            // or form.
            if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith(basicSyntax))
                return false;

            try
            {
                var credentials = authHeader.Substring(basicSyntax.Length).Trim();
                // The split is limited to two parts, so decoded text "name:pa:ss" yields the user
                // "name" and the password "pa:ss".
                var extractedCredentials = Encoding.UTF8.GetString(Convert.FromBase64String(credentials)).Split(new char[] { ':' }, 2);

                if (extractedCredentials.Length != 2)
                    return false;

                username = extractedCredentials[0];
                password = extractedCredentials[1];
                return true;
            }
            catch
            {
                // Invalid base64 lands here and returns false instead of failing the request.
                return false;
            }
        }

        /// <summary>
        /// This is the JSON body returned by Execute; Values stays empty unless the caller waited
        /// for the process to finish.
        /// </summary>
        class ServiceResponse
        {
            public bool Success { get; set; }
            public string Message { get; set; } = string.Empty;
            public IDictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
        }
    }
}
