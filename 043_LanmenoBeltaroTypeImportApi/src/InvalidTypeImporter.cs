/*
 * Fallback importer that reports an "Unsupported data type" error and creates an empty type array.
 */
using System;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class InvalidTypeImporter : ITypeImporter
    {
        public ImportInfo GetImportInfo()
        {
            return ImportInfo.ForError("Unsupported data type");
        }

        public CustomType[] CreateFromData()
        {
            return Array.Empty<CustomType>();
        }
    }
}
