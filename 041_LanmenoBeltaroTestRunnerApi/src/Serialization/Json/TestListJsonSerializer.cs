/*
 * Serializes a test list to indented JSON. It skips parent-folder back-references and one of the
 * two test project properties, and tags polymorphic values with a short type name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Lanmeno.Beltaro.TestRunner.Api.Domain;

namespace Lanmeno.Beltaro.TestRunner.Api.Serialization.Json
{
    public static class TestListJsonSerializer
    {
        public static string ToJson(this TestList testList, bool allowSolutionTestProject)
        {
            // With allowSolutionTestProject true the TestProjects property is skipped, otherwise
            // TestProject is; ParentFolder is skipped on every type.
            var resolver = new IgnorePropertiesResolver(new[] { "ParentFolder", allowSolutionTestProject ? "TestProjects" : "TestProject" });

            var binder = new KnownTypesBinder(new List<Type> { typeof(Folder), typeof(TestFixture) });

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = resolver,
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = binder,
                Formatting = Formatting.Indented
            };

            return JsonConvert.SerializeObject(testList, jsonSerializerSettings);
        }
    }
}
