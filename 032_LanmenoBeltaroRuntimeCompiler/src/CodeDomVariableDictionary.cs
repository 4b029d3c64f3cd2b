using System;
using System.CodeDom;
using System.Linq;
using System.Collections.Generic;
using Lanmeno.Beltaro.Common.SDK.System.Variables;
using System.Diagnostics;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Dictionary of string to CodeExpression and string.
    /// Can contain CodeDomVariable for BeltaroId and string for VariableName.
    /// </summary>
    internal class CodeDomVariableDictionary
    {
        /// <summary>
        /// Keys are Beltaro ids or qualified system-variable names; values are either snippets (system
        /// variables) or CodeDomVariable instances.
        /// </summary>
        private Dictionary<string, CodeExpression> variables = new Dictionary<string, CodeExpression>();

        public CodeDomVariableDictionary(IEnumerable<CodeDomSetting> settings)
        {
            // System variables come first, so a setting or later variable reusing one of their
            // names makes Dictionary.Add throw.
            foreach (var systemVariable in VariableBase.AllVariables())
                variables.Add(systemVariable.QualifiedName, new CodeSnippetExpression(systemVariable.Value));

            // The settings root is registered only when at least one setting exists, so generated
            // code never references an empty settings holder.
            if (settings.Any())
                AddVariable("$.Settings", typeof(object).Name, CodeDomClassHelpers.SettingValuesName);

            foreach (var setting in settings)
                variables.Add(setting.Id, new CodeDomVariable(setting.TypeName, setting.Property.Name));
        }

        /// <summary>
        /// Takes the suggested instance name and adds it to the scope of variables, with a valid name. If an instance with
        /// the same valid name already exists, it adds a numeral to differentiate the two.
        /// </summary>
        public string GetValidNameAndAddToVariables(string suggestedInstanceName, string variableKey, string typeName, string variableReference = null)
        {
            // The assert fires before the add; without it a duplicate key would still make
            // Dictionary.Add throw an ArgumentException.
            Trace.Assert(!variables.Keys.Contains(variableKey), $"BeltaroName {variableKey} already represented in list of variables.");

            var newInstanceName = GetValidName(suggestedInstanceName);
            variables.Add(variableKey, new CodeDomVariable(typeName, newInstanceName, variableReference));

            return newInstanceName;
        }

        private string GetValidName(string suggestedInstanceName)
        {
            var valid = CodeDomHelpers.Instance.CreateValidIdentifier(suggestedInstanceName);
            var number = 0;
            var newName = valid;
            // Only CodeDomVariable names are checked, so snippet-backed system variables never
            // block a name. "order", "order1", "order2" are tried in turn.
            while (variables.Values.OfType<CodeDomVariable>().FirstOrDefault(x => x.InstanceName == newName) != null)
            {
                number++;
                newName = valid + number;
            }

            return newName;
        }

        public void AddVariable(string variableKey, string typeName, string instanceName)
        {
            variables.Add(variableKey, new CodeDomVariable(typeName, instanceName));
        }

        /// <summary>
        /// Removes a variable from the scope when it is no longer needed
        /// - E.g. When an Until step has completed its iteration and no longer needs the variable corresponding to the current value.
        /// </summary>
        public void RemoveVariable(string variableKey)
        {
            // Removing an absent key is a silent no-op for Dictionary, so the assert is the only
            // signal of a mismatched scope.
            Trace.Assert(variables.Keys.Contains(variableKey), $"BeltaroName {variableKey} not present in list of variables.");
            variables.Remove(variableKey);
        }

        /// <summary>
        /// Returns generated C# code to reference the root of a variable.
        /// </summary>
        public CodeVariableReferenceExpression GetVariableRootReference(string variableKey)
        {
            // Throws a NullReferenceException for a snippet-backed key, since the cast yields
            // null; only CodeDomVariable entries have an instance name.
            return new CodeVariableReferenceExpression((variables[variableKey] as CodeDomVariable).InstanceName);
        }

        public bool Contains(string variableKey)
        {
            return variables.ContainsKey(variableKey);
        }

        public CodeExpression GetVariableDataReference(string variableKey)
        {
            return variables[variableKey];
        }

        public Dictionary<string, string> GetVariableReferenceLookup()
        {
            // Snippets map to their raw code text and variables map to VariableName; this lookup
            // feeds expression compilation.
            return variables.ToDictionary(x => x.Key, x => x.Value is CodeSnippetExpression ? ((CodeSnippetExpression)x.Value).Value : (x.Value as CodeDomVariable).VariableName);
        }
    }
}
