using System;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Helper methods for Custom Types.
    /// </summary>
    public static class CustomTypeHelpers
    {
        /// <summary>
        /// Determines whether a Custom Type can be created from the specified data.
        /// </summary>
        /// <param name="data">The data from which to generate a CustomType.</param>
        /// <param name="error">If the data is not supported, then the error is in this out parameter.</param>
        /// <returns>True, if Custom Types can be created, otherwise false.</returns>
        public static bool CanCreateFromData(string data, out string error)
        {
            // Passes no name and no naming function, so the chosen reader must only inspect the
            // data here and never call getUniqueName.
            return DataTypeToCustomType.Create(null, data, null).CanCreateFromData(out error);
        }


        /// <summary>
        /// Creates Custom Types based on the specified data.
        /// </summary>
        /// <param name="desiredName">The desired name of the type that will be created.</param>
        /// <param name="data">The data from which to generate a CustomType.</param>
        /// <param name="getUniqueName">A function that given the name and whether the name does not next to a name seed, returns an unique name.</param>
        /// <returns>The generated CustomTypes.</returns>
        public static Domain.CustomType[] CreateFromData(string desiredName, string data, Func<string, bool, string> getUniqueName)
        {
            // The reader is picked from the data each call; data that matches no format yields an
            // empty array rather than an exception.
            return DataTypeToCustomType.Create(desiredName, data, getUniqueName).CreateFromData();
        }
    }
}
