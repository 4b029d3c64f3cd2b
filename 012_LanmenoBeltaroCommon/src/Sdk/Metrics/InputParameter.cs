/*
 * Stores one named input value for an execution, linked by ExecutionId. The three-argument
 * constructor also assigns a fresh GUID string as its own id.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.Metrics
{
    public class InputParameter
    {
        public InputParameter() { }

        public InputParameter(string executionId, string name, string value)
        {
            InputParameterId = Guid.NewGuid().ToString();
            ExecutionId = executionId;
            Name = name;
            Value = value;
        }

        public string InputParameterId { get; set; }
        public string ExecutionId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
