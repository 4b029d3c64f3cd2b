/*
 * Keeps one cached reference for each known system variable, built from SystemVariables.All the
 * first time the type is used. Create looks up a cached entry by plain name. A property access on
 * such a reference gives a new reference with the same id and name but the property's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.AssemblyResolution;

namespace Lanmeno.Beltaro.Domain
{
    [Serializable]
    internal class SystemVariableReference : ReferenceBase
    {
        protected SystemVariableReference(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private SystemVariableReference(string id, string name, ITypeReference? type)
            : base(id, name, type, Enumerable.Empty<IPropertySegment>(), AccessType.Read | AccessType.Write, true)
        {
        }

        public override bool IsSystemVariable
        {
            get { return true; }
        }

        public override IReferenceExpressionData CreatePropertyReference(ITypeProperty property, string propertyOperator = ".")
        {
            // Only the type changes here. The result keeps the variable's id and name, still
            // reports IsSystemVariable, and has no property path.
            return new SystemVariableReference(this.Id, this.Name, property.TypeReference);
        }

        /// <summary>
        /// A system variable has no property path, so it resolves to itself.
        /// </summary>
        public override IReference Resolve(IReference referenceToResolve)
        {
            return this;
        }

        #region Static

        /// <summary>
        /// The dictionary is keyed by each variable's Name, while the stored reference uses
        /// QualifiedName as both its id and its name.
        /// </summary>
        static readonly Dictionary<string, SystemVariableReference> references;

        static SystemVariableReference()
        {
            // This runs in the static constructor, so the resolver must already provide an
            // ITypeReferenceFactory. If it fails, the failure surfaces as a
            // TypeInitializationException.
            ITypeReferenceFactory typeReferenceFactory = Resolver.Get<ITypeReferenceFactory>();

            // ToDictionary throws if two variables share a Name. A variable with a null ReturnType
            // gets a null type instead of a compiled type reference.
            references = SystemVariables.All.ToDictionary(
                item => item.Name,
                item => new SystemVariableReference(
                    item.QualifiedName,
                    item.QualifiedName,
                    item.ReturnType is null ? null : typeReferenceFactory.CreateCompiled(item.ReturnType)
                    )
                );
        }

        public static IReference Create(string name)
        {
            // An unknown name makes the dictionary indexer throw KeyNotFoundException instead of
            // returning null.
            return references[name];
        }

        #endregion
    }
}
