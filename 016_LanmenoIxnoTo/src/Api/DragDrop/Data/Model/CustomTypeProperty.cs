using System;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data.Model
{
    /// <summary>
    /// The stored form of a custom type property in a <see cref="SerializableBeltaroFile"/>: its values, with
    /// types, data and parameters as JSON strings written by <see cref="Store"/>.
    /// </summary>
    [Serializable]
    internal class CustomTypeProperty
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string CustomTypeId { get; set; }

        public string TypeReference { get; set; }
    }
}
