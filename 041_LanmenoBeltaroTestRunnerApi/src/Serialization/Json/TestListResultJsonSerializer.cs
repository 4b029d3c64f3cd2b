/*
 * Serializes a test list result to indented JSON with every property included, writing
 * assembly-free type names where a value's runtime type differs from its declared type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

namespace Lanmeno.Beltaro.TestRunner.Api.Serialization.Json
{
    public static class TestListResultJsonSerializer
    {
        public static string ToJson(this TestListResult testListResult)
        {
            // These three result types are the only ones this binder resolves back from a type
            // name when reading.
            var binder = new KnownTypesBinder(new List<Type> { typeof(FolderResult), typeof(TestFixtureResult), typeof(TestProjectResult) });

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = binder,
                Formatting = Formatting.Indented
            };

            return JsonConvert.SerializeObject(testListResult, jsonSerializerSettings);
        }
    }
}
