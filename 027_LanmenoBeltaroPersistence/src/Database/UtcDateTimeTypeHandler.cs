using Dapper;
using System;
using System.Data;

namespace Lanmeno.Beltaro.Persistence.Database
{
    /// <summary>
    /// Maps a C# DateTime value to a SQLite TEXT value.
    /// </summary>
    internal class UtcDateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        /// <summary>
        /// Single shared instance; the constructor is private.
        /// </summary>
        public static readonly UtcDateTimeTypeHandler Default = new UtcDateTimeTypeHandler();

        UtcDateTimeTypeHandler()
        {
        }

        /// <summary>
        /// Converts the database TEXT value to a C# DateTime value.
        /// </summary>
        public override DateTime Parse(object value)
        {
            DateTime result;

            // The provider may already return a DateTime, so no parsing is needed then.
            if (value is DateTime dateTimeValue)
            {
                result = dateTimeValue;
            }
            else if (value is string)
            {
                // Parses using the current culture, so the stored text must match that culture's
                // format.
                result = DateTime.Parse(value as string);
            }
            else
            {
                // Null reaches this branch, so a null column throws rather than returning a
                // default.
                throw new Exception(String.Format("[{0} cannot be converted to a DateTime.", value));
            }

            if (result.Kind != DateTimeKind.Utc)
            {
                // SpecifyKind relabels the value as UTC without converting it, so a local time
                // keeps its clock value.
                result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
            }

            return result;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
            // Reading only; writing DateTime parameters through this handler throws.
            throw new NotSupportedException();
        }
    }
}
