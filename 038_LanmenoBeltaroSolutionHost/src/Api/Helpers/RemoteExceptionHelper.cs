using System;
using System.Linq;
using System.IO;
using Lanmeno.Beltaro.SolutionHost.Interfaces;
using System.Runtime.Serialization.Formatters.Binary;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Helper class to convert an exception object to a remote exception.
    /// </summary>
    internal static class RemoteExceptionHelper
    {
        /// <summary>
        /// Create a RemoteException from an exception object.
        /// </summary>
        /// <param name="exception">Exception object to serialise</param>
        /// <returns>Returns an equivalent RemoteException</returns>
        internal static RemoteException Create(Exception exception)
        {
            // The whole exception graph is serialised with BinaryFormatter. Any exception or inner
            // exception that cannot be serialised makes Serialize throw.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            BinaryFormatter bformatter = new BinaryFormatter();

            using (MemoryStream stream = new MemoryStream())
            {
                bformatter.Serialize(stream, exception);

                // Base64 carries the binary payload as a string field in the remote contract.
                return new RemoteException()
                {
                    SerializedException = Convert.ToBase64String(stream.ToArray())
                };
            }
        }

    }
}
