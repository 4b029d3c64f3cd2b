/*
 * Dapper handler that reads DateTime or string column values into a DateTime marked as UTC, with
 * any other value type throwing; writing parameters throws NotSupportedException, and the private
 * constructor leaves Default as the only instance.
 */
using Dapper;
using System;
using System.Data;

namespace Lanmeno.Beltaro.Runtime.Metrics.Database
{
    internal class UtcDateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public static readonly UtcDateTimeTypeHandler Default = new UtcDateTimeTypeHandler();

        private UtcDateTimeTypeHandler() { }

        public override DateTime Parse(object value)
        {
            var raw = value is DateTime rawDateTime
                ? rawDateTime
                : value is string rawString
                    ? DateTime.Parse(rawString)
                    : throw new Exception($"[{value} cannot be converted to a DateTime.");

            // SpecifyKind changes only the Kind, not the clock value: 10:00 Local becomes 10:00
            // Utc.
            if (raw.Kind != DateTimeKind.Utc)
                raw = DateTime.SpecifyKind(raw, DateTimeKind.Utc);

            return raw;
        }

        public override void SetValue(IDbDataParameter parameter, DateTime value)
            => throw new NotSupportedException();
    }
}
