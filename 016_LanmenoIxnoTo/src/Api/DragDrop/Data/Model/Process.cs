using System;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data.Model
{
    /// <summary>
    /// The stored form of a process in a <see cref="SerializableBeltaroFile"/>: its values, with
    /// types, data and parameters as JSON strings written by <see cref="Store"/>.
    /// </summary>
    [Serializable]
    internal class Process
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public bool SingleInstance { get; set; }

        public string Parameters { get; set; }

        public string Result { get; set; }

        public string[] GeneratedIds { get; set; }

        public ProcessType ProcessType { get; set; }
    }
}
