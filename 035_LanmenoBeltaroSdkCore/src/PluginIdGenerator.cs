using System.Text;

namespace Lanmeno.Beltaro.Sdk.Core
{
    /// <summary>
    /// Issues ids for items a plugin creates (execution paths, events, service functions, parameters): random
    /// four-character ids from 62 letters and digits, never repeating an id issued or registered in this process.
    /// </summary>
    public sealed class PluginIdGenerator
    {
        private const int IdLength = 4;
        private const string SelectionChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private readonly HashSet<string> issuedIds = new HashSet<string>();
        private readonly Random random = new Random();

        private PluginIdGenerator()
        {
        }

        /// <summary>
        /// The process-wide generator.
        /// </summary>
        public static PluginIdGenerator Instance { get; } = new PluginIdGenerator();

        public string Generate()
        {
            var idBuilder = new StringBuilder(IdLength);
            string id;

            do
            {
                idBuilder.Clear();
                for (int index = 0; index < IdLength; index++)
                {
                    idBuilder.Append(SelectionChars[random.Next(SelectionChars.Length)]);
                }

                id = idBuilder.ToString();
            } while (!issuedIds.Add(id));

            return id;
        }

        /// <summary>
        /// Marks an id that already exists as taken, so Generate will not issue it; a repeat is ignored.
        /// </summary>
        public void Register(string id)
        {
            issuedIds.Add(id);
        }
    }
}
