using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a solution setting: a named, typed value that processes and other settings
    /// can refer to.
    /// </summary>
    public class Setting : DomainItem
    {
        private ITypeReference typeReference;
        private string value;
        private bool secret;

        /// <summary>
        /// Initializes a new instance of the <see cref="Setting" /> class.
        /// </summary>
        public Setting()
            : this("Setting1", null, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Setting" /> class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="typeReference">The type of the setting value.</param>
        /// <param name="value">The value of the setting, which may refer to other settings.</param>
        /// <param name="secret">Whether the value is kept in the secret store rather than the solution files.</param>
        /// <param name="id">The ID of the setting. Will be auto generated if not provided.</param>
        public Setting(string name, ITypeReference typeReference, string value, bool secret, string id = null)
            : base(name, id)
        {
            this.typeReference = typeReference;
            this.value = value;
            this.secret = secret;
        }

        /// <summary>
        /// The type of the setting value.
        /// </summary>
        public ITypeReference TypeReference
        {
            get { return typeReference; }
            set { ChangeProperty(ref typeReference, value); }
        }

        /// <summary>
        /// The value of the setting as entered, with any references to other settings unresolved.
        /// </summary>
        public string Value
        {
            get { return value; }
            set { ChangeProperty(ref this.value, value); }
        }

        /// <summary>
        /// Whether the value is kept in the secret store rather than the solution files.
        /// </summary>
        public bool Secret
        {
            get { return secret; }
            set { ChangeProperty(ref secret, value); }
        }

        /// <summary>
        /// Gets the value with every reference to another setting of the solution replaced by
        /// that setting's resolved value. A reference to a setting the solution does not hold is
        /// left as it is written.
        /// </summary>
        /// <returns>The resolved value, or null when the setting has no value.</returns>
        public object GetResolvedValue()
        {
            return Resolve(Resolver.Get<ISettingReferenceExtractor>(), new List<Setting>());
        }

        private string Resolve(ISettingReferenceExtractor referenceExtractor, List<Setting> settingsBeingResolved)
        {
            if (value == null)
                return null;

            // A setting met again while its own value is being resolved refers to itself through
            // the chain, which has no resolved value.
            if (settingsBeingResolved.Contains(this))
                throw new Exception($"Setting [{Name}] contains a circular reference.");

            settingsBeingResolved.Add(this);

            var settings = GetSolution()?.Settings ?? Enumerable.Empty<Setting>();
            var resolvedValue = value;
            foreach (var reference in referenceExtractor.ExtractReferences(value))
            {
                var referencedSetting = settings.FirstOrDefault(s => s.Name == reference.SettingName);
                if (referencedSetting != null)
                {
                    resolvedValue = resolvedValue.Replace(reference.Placeholder, referencedSetting.Resolve(referenceExtractor, settingsBeingResolved));
                }
            }

            settingsBeingResolved.Remove(this);
            return resolvedValue;
        }
    }
}
