using System;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data.Model
{
    /// <summary>
    /// The stored form of a function in a <see cref="SerializableBeltaroFile"/>: its values, with
    /// types, data and parameters as JSON strings written by <see cref="Store"/>.
    /// </summary>
    [Serializable]
    internal class Function
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public string FunctionData { get; set; }

        public int Sequence { get; set; }

        public string FunctionType { get; set; }

        public string[] GeneratedIds { get; set; }
    }
}
