/*
 * Turns a command status change into an anonymous payload made of the common command fields plus a
 * Data part chosen by command type and status. Resume commands carry the solution name. Process
 * and folder commands carry the name while in progress, and the name with the current solution
 * state once completed. Service start and stop look up the service name on the server. Any other
 * type throws, and so does a service id that cannot be found.
 */
namespace Lanmeno.Beltaro.Server.Core.SignalR
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanmeno.Beltaro.Server.Api;
    using Lanmeno.Beltaro.Server.Api.Helpers;
    using Lanmeno.Beltaro.Server.Api.Interfaces;
    using Lanmeno.Beltaro.Server.Api.Model;

    internal static class EventDataBuilder
    {
        public static object GetDataObject(Server beltaroServer, ICommand command, IDictionary<string, object> additionalCommandInfo)
        {
            // CommandId is the command's own hash code. Data is null for process and folder
            // commands whose status is neither in progress nor completed.
            return new
            {
                command.Type,
                command.User,
                command.Status,
                command.Message,
                CommandId = command.GetHashCode(),
                Data = GetTypeSpecificData(beltaroServer, command, additionalCommandInfo)
            };
        }

        private static object GetTypeSpecificData(Server beltaroServer, ICommand command, IDictionary<string, object> additionalCommandInfo)
        {
            switch (command.Type)
            {
                case CommandType.ResumeExtendedTraversal:
                case CommandType.ResumeDebugging:
                    return GetSolutionCommandData(additionalCommandInfo);

                case CommandType.ProcessCreateOrUpdate:
                case CommandType.ProcessDelete:
                case CommandType.ProcessCopy:
                case CommandType.ProcessMove:
                case CommandType.ProcessRename:
                case CommandType.FolderCreate:
                case CommandType.FolderDelete:
                case CommandType.FolderCopy:
                case CommandType.FolderMove:
                case CommandType.FolderRename:
                    // Example: FolderMove in progress yields only SolutionName, and after
                    // CompletedWithErrors it also carries CurrentState; any other status gives
                    // null Data.
                    switch (command.Status)
                    {
                        case CommandStatus.InProgress:
                            return GetSolutionCommandData(additionalCommandInfo);

                        case CommandStatus.Completed:
                        case CommandStatus.CompletedWithErrors:
                            return GetDetailedSolutionCommandData(additionalCommandInfo);

                        default:
                            return null;
                    }
                case CommandType.StartService:
                case CommandType.StopService:
                    return GetServiceCommandData(beltaroServer, additionalCommandInfo);

                default:
                    // The exception propagates out of GetDataObject, so no payload is built for
                    // such a command.
                    throw new Exception($"Invalid command type [{command.Type}] specified.");
            }
        }

        private static object GetSolutionCommandData(IDictionary<string, object> additionalCommandInfo)
        {
            return new
            {
                SolutionName = additionalCommandInfo.GetSolutionName()
            };
        }

        private static object GetDetailedSolutionCommandData(IDictionary<string, object> additionalCommandInfo)
        {
            // The cast types the property as object. System.Text.Json, which the broadcaster uses,
            // then writes every member of the state's runtime type rather than only the members of
            // its declared type.
            return new
            {
                SolutionName = additionalCommandInfo.GetSolutionName(),
                CurrentState = (object)additionalCommandInfo.GetSolutionState()
            };
        }

        private static object GetServiceCommandData(Server beltaroServer, IDictionary<string, object> additionalCommandInfo)
        {
            string solutionName = additionalCommandInfo.GetSolutionName();
            string serviceId = additionalCommandInfo.GetServiceId();
            // Pairs each solution with each of its services and keeps only the pairs matching both
            // the solution name and the service id, so the id is resolved within the named
            // solution alone.
            var services = beltaroServer.Solutions
                .SelectMany(solution => solution.Services, (solution, service) => new { solution, service })
                .Where(c => c.solution.Name == solutionName && c.service.Id == serviceId)
                .Select(c => new { ServiceName = c.service.Name });
            // SingleOrDefault throws if more than one pair matches; no match at all leads to the
            // exception below, which names the id.
            var service = services.SingleOrDefault();
            if (service == null)
            {
                throw new Exception("Cannot locate service from id [" + serviceId + "].");
            }
            return new
            {
                ServiceId = serviceId,
                SolutionName = solutionName,
                ServiceName = service.ServiceName
            };
        }
    }
}
