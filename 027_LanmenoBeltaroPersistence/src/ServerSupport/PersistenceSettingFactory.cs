/*
 * Builds a PersistenceSetting from a solution-file type id by choosing the CLR type and short type
 * name that belong to each supported Compiled: id.
 */
using System;

namespace Lanmeno.Beltaro.Persistence.ServerSupport
{
    internal static class PersistenceSettingFactory
    {
        /// <summary>
        /// Ids match exactly and case-sensitively; Compiled:Int64 gets the short name Integer with
        /// typeof(long), while the others reuse their own type name. Any other id, null included,
        /// reaches the discard arm and throws ArgumentException, e.g. Compiled:Int32 gives Invalid
        /// setting type [Compiled:Int32].
        /// </summary>
        internal static PersistenceSetting Create(string solutionFileTypeId, string id, string name, string defaultValue, bool isSecret) =>
            solutionFileTypeId switch
            {
                "Compiled:Boolean" => new PersistenceSetting(id, name, defaultValue, isSecret, "Boolean", solutionFileTypeId, typeof(bool)),
                "Compiled:Byte" => new PersistenceSetting(id, name, defaultValue, isSecret, "Byte", solutionFileTypeId, typeof(Byte)),
                "Compiled:DateTime" => new PersistenceSetting(id, name, defaultValue, isSecret, "DateTime", solutionFileTypeId, typeof(DateTime)),
                "Compiled:Decimal" => new PersistenceSetting(id, name, defaultValue, isSecret, "Decimal", solutionFileTypeId, typeof(decimal)),
                "Compiled:Double" => new PersistenceSetting(id, name, defaultValue, isSecret, "Double", solutionFileTypeId, typeof(double)),
                "Compiled:String" => new PersistenceSetting(id, name, defaultValue, isSecret, "String", solutionFileTypeId, typeof(string)),
                "Compiled:Int64" => new PersistenceSetting(id, name, defaultValue, isSecret, "Integer", solutionFileTypeId, typeof(long)),
                _ => throw new ArgumentException("Invalid setting type [" + solutionFileTypeId + "].")
            };
    }
}
