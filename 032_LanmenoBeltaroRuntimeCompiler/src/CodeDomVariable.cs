using System;
using System.CodeDom;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Represents a variable used by the dynamically generated plugin assembly.
    /// Uses the code dom variable name as the reference expression.
    /// </summary>
    public class CodeDomVariable : CodeVariableReferenceExpression
    {
        public CodeDomVariable(string typeName, string instanceName, string variableReference = null)
        {
            TypeName = typeName;
            InstanceName = instanceName;
            // With a variableReference format, {0} is replaced by the instance name, for example
            // "ctx.{0}" with "total" gives "ctx.total"; if it is null or whitespace, the instance
            // name is used as it is.
            VariableName = String.IsNullOrWhiteSpace(variableReference) ? instanceName : String.Format(variableReference, InstanceName);
        }

        public string InstanceName { get; private set; }

        public string TypeName { get; private set; }
    }
}
