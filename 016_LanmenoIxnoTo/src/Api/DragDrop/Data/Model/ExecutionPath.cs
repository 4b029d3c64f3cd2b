using System;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data.Model
{
    /// <summary>
    /// The stored form of a execution path in a <see cref="SerializableBeltaroFile"/>: its values, with
    /// types, data and parameters as JSON strings written by <see cref="Store"/>.
    /// </summary>
    [Serializable]
    internal class ExecutionPath
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public string PluginId { get; set; }

        public int Sequence { get; set; }
    }
}
