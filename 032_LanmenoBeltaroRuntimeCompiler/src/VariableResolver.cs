using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.System.Variables;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Manages a collection of variables, including resolving variable name conflicts.
    /// </summary>
    class VariableResolver
    {
        VariableCollection variables;

        /// <summary>
        /// Initialises all system variables and settings into <see cref="VariableCollection"/>.
        /// </summary>
        /// <param name="settings">Defines the settings used by the process.</param>
        /// <param name="typeResolver">Provides fully qualified names for types.</param>
        public VariableResolver(Settings settings, TypeResolver typeResolver)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            if (typeResolver == null)
                throw new ArgumentNullException(nameof(typeResolver));

            // Keys are unique across system variables and settings, so a setting whose id matches
            // a system variable's qualified name makes the constructor throw.
            variables = new VariableCollection();
            foreach (var v in VariableBase.AllVariables())
                AddVariable(v.QualifiedName, typeResolver.GetCodeTypeName(v.ReturnType), v.Value);

            // The settings container variable is only registered when at least one setting exists,
            // so "$.Settings" is absent from the lookup for a process without settings.
            if (settings.Any())
            {
                AddVariable("$.Settings", typeof(object).Name, Settings.InstanceName);
                foreach (var setting in settings)
                    AddVariable(setting.Id, setting.TypeName, setting.PropertyName);
            }
        }

        /// <summary>
        /// Determines whether the variable collection contains an element with the specified key.
        /// </summary>
        public bool Contains(string key)
        {
            return variables.Contains(key);
        }

        /// <summary>
        /// Gets a <see cref="IReadOnlyDictionary{TKey, TValue}"/> of reference IDs to variable names.
        /// The returned lookup dictionary is a snapshot of state at the point of calling this method.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetLookup()
        {
            // A new dictionary is built on each call, so variables added or removed afterwards are
            // not reflected in a lookup already handed out.
            return variables.ToDictionary(v => v.Key, v =>  v.VariableName);
        }

        /// <summary>
        /// Adds a variable to the collection.
        /// </summary>
        /// <param name="key">The key of the variable.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="variableName">The variable name.</param>
        public void AddVariable(string key, string typeName, string variableName)
        {
            // Duplicate keys are rejected explicitly; the keyed collection would also throw, but
            // with a less descriptive message.
            if (Contains(key))
                throw new Exception($@"Variable with key ""{key}"" is already present in the list of variables.");

            variables.Add(new Variable(key, typeName, variableName));
        }

        /// <summary>
        /// Gets a valid name for a variable and adds it to the collection.
        /// </summary>
        /// <param name="key">The key of the variable.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="suggestedVariableName">Suggested name for the variable.</param>
        /// <returns>The valid variable name that was added to the collection.</returns>
        public string GetValidNameAndAddToVariables(string key, string typeName, string suggestedVariableName)
        {
            // The name is made unique before the key is checked, so a duplicate key still throws
            // from AddVariable and nothing is added.
            var validName = GetValidName(suggestedVariableName);
            AddVariable(key, typeName, validName);
            return validName;
        }

        /// <summary>
        /// Removes a variable from the collection.
        /// </summary>
        /// <param name="key">The key of the variable to remove.</param>
        public void RemoveVariable(string key)
        {
            if (!Contains(key))
                throw new Exception($@"Variable with key ""{key}"" is not present in the list of variables.");

            variables.Remove(key);
        }

        /// <summary>
        /// Gets the name of the variable with the specified key.
        /// </summary>
        /// <param name="key">The key of the variable.</param>
        public string GetVariableName(string key)
        {
            if (!Contains(key))
                throw new Exception($@"Variable with key ""{key}"" is not present in the list of variables.");

            return variables[key].VariableName;
        }

        /// <summary>
        /// Gets a valid name for a variable to avoid clashes in allocated process scoped variable names.
        /// </summary>
        private string GetValidName(string suggestedVariableName)
        {
            var newName = suggestedVariableName.CreateValidIdentifier();
            var originalName = newName;
            var suffix = 1;

            // Uniqueness is checked against variable names, not keys, with a linear scan per
            // attempt. For example, if "count" and "count1" are taken, the result is "count2".
            while (variables.FirstOrDefault(v => v.VariableName == newName) != null)
                newName = $"{originalName}{suffix++}";

            return newName;
        }

        class Variable
        {
            public Variable(string key, string typeName, string variableName)
            {
                Key = key;
                TypeName = typeName;
                VariableName = variableName;
            }

            public string Key { get; }
            public string TypeName { get; }
            public string VariableName { get; }
        }

        /// <summary>
        /// Lookups and removals go by Variable.Key, so Contains, Remove and the indexer all take
        /// the reference key rather than the generated name.
        /// </summary>
        class VariableCollection : System.Collections.ObjectModel.KeyedCollection<string, Variable>
        {
            protected override string GetKeyForItem(Variable item) => item.Key;
        }
    }
}
