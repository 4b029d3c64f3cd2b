/*
 * Issues random four-character ids drawn from 62 letters and digits, which gives 62^4 = 14,776,336
 * possibilities. Generation keeps drawing until it finds an id that has not been generated or
 * registered before. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    public static class IdGenerator
    {
        private static readonly HashSet<string> issuedIds = new HashSet<string>();
        private static readonly Random random = new Random();
        private const int IdLength = 4;
        private const string SelectionChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        /// <summary>
        /// The builder is pre-filled with four spaces so each index can be assigned through the
        /// indexer.
        /// </summary>
        private static readonly StringBuilder idBuilder = new StringBuilder(new string(' ', IdLength), IdLength);

        public static string Generate()
        {
            string id;

            do
            {
                for (int index = 0; index < IdLength; index++)
                {
                    idBuilder[index] = SelectionChars[random.Next(SelectionChars.Length)];
                }

                id = idBuilder.ToString();
            } while (!issuedIds.Add(id));

            return id;
        }

        /// <summary>
        /// Reserves an id created elsewhere so Generate never returns it. A null or wrong-length id
        /// throws, and registering an id twice has no effect.
        /// </summary>
        public static void Register(string id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            
            if (id.Length != IdLength)
                throw new Exception($"Id \"{id}\" has an invalid length. Expected {IdLength} but was {id.Length}.");

            issuedIds.Add(id);
        }
    }
}
