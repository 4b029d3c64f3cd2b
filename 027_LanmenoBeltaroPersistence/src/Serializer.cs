using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Json;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Persistence.Converters;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Serializes and deserializes BELTARO objects. Sets the required options and converters for BELTARO serialization.
    /// </summary>
    internal class Serializer
    {
        public Serializer(JsonITypeReferenceConverter typeReferenceConverter)
        {
            Options = new JsonSerializerOptions { WriteIndented = true }
                .WithTypeConverterConverter()
                .WithStringEnumConverter()
                .WithRelaxedEncoding();
            // The type reference converter is required and is added ahead of the others;
            // System.Text.Json uses the first converter that accepts a type.
            Options.Converters.Add(typeReferenceConverter ?? throw new ArgumentNullException(nameof(typeReferenceConverter)));
            // The nested serializer receives this same Options instance, whose converter list is
            // still being filled here, so it sees converters added after it.
            Options.Converters.Add(new JsonSelectiveISerializableConverter(new Converters.Serializer(Options)));
            Options.Converters.Add(new JsonITypeDefinitionConverter());
            Options.Converters.Add(new JsonIExpressionConverter());
            Options.Converters.Add(new JsonConcreteClassConverter());
            Options.Converters.Add(new JsonITypeResolverConverter());
            Options.Converters.Add(new JsonPackageDependencyConverter());
        }

        /// <summary>
        /// Options used to serialize and deserialize BELTARO data.
        /// </summary>
        public JsonSerializerOptions Options { get; }

        /// <summary>
        /// Sets the <see cref="ITypeResolver"/> converter's type resolver.
        /// </summary>
        /// <param name="resolver">The type resolver to set.</param>
        public void SetTypeResolver(ITypeResolver resolver)
        {
            // Single throws unless exactly one resolver converter is registered; the converter is
            // mutated in place, so this affects every later call that uses Options.
            Options.Converters.OfType<JsonITypeResolverConverter>().Single().TypeResolver = resolver;
        }

        /// <summary>
        /// Serializes an object using the options that should be used when serializing BELTARO data.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>The serialized JSON string.</returns>
        public string Serialize(object obj) => JsonSerializer.Serialize(obj, Options);

        /// <summary>
        /// Deserializes the JSON contents of a file into an object using the specified options.
        /// </summary>
        /// <typeparam name="T">The type of object to deserialize into.</typeparam>
        /// <param name="filePath">The path of the file from which to read.</param>
        /// <returns>The deserialized object.</returns>
        public T? DeserializeFile<T>(string filePath)
        {
            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing.
            using var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return JsonSerializer.Deserialize<T>(fileStream, Options);
        }

        /// <summary>
        /// Asynchronously deserializes the JSON contents of a file into an object using the specified options and cancellation token.
        /// </summary>
        /// <typeparam name="T">The type of object to deserialize into.</typeparam>
        /// <param name="filePath">The path of the file from which to read.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task to represent the deserialization.</returns>
        public async Task<T?> DeserializeFileAsync<T>(string filePath, CancellationToken cancellationToken)
        {
            await using var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return await JsonSerializer.DeserializeAsync<T>(fileStream, Options, cancellationToken);
        }
    }
}
