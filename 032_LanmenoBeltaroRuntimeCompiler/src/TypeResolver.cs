/*
 * Extends the plugin type resolver for one solution. Registering a domain custom type stores its
 * type reference under an identifier built from its Id and adds a matching custom type definition
 * to the solution. Each compiled type it resolves adds its assembly to the solution's references.
 * A caller may install a callback that takes precedence when mapping values to type references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using DomainCustomType = Lanmeno.Beltaro.Domain.CustomType;
using DomainServiceEvent = Lanmeno.Beltaro.Domain.ServiceEvent;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class TypeResolver : Plugin.Compiler.TypeResolver
    {
        private readonly Solution solution;
        private readonly IEnumerable<string> eventInputOutputIds;

        internal TypeResolver(Solution solution, string customTypesNamespace) : base(customTypesNamespace)
        {
            this.solution = solution ?? throw new ArgumentNullException(nameof(solution));
            // Ids of custom types whose parent is a service event are gathered once, as a list,
            // when the resolver is constructed.
            eventInputOutputIds = this.solution.DomainItem.GetDescendantsOfType<DomainCustomType>().Where(ct => ct.Parent is DomainServiceEvent).Select(ct => ct.Id).ToList();
        }

        internal Func<object, ITypeReference> GetTypeReferenceCallback { get; set; }

        public override ITypeReference GetTypeReference(object value)
        {
            ITypeReference typeReference = null;
            if (GetTypeReferenceCallback != null)
                typeReference = GetTypeReferenceCallback(value);
            // The base lookup is used when no callback is set or when the callback returns null.
            return typeReference ?? base.GetTypeReference(value);
        }

        public void RegisterCustomType(DomainCustomType customType)
        {
            AddTypeReference(SyntaxHelpers.CreateValidIdentifier(customType.Id), customType.ToTypeReference());
        }

        protected override void AddTypeReference(string className, ITypeReference typeReference)
        {
            // A class name that has already been collected is ignored, so registering the same
            // custom type again, for example from a second project, adds no second definition.
            if (TypeReferencesCollected.ContainsKey(className))
                return;

            base.AddTypeReference(className, typeReference);

            solution.CustomTypeDefinitions.Add(GetCustomTypeDefinition(className, typeReference));
        }

        protected override void OnCompiledTypeResolved(Type type)
        {
            if (type != null)
                solution.ReferenceAssemblies.Add(type.Assembly);

            base.OnCompiledTypeResolved(type);
        }

        private CustomTypeDefinition GetCustomTypeDefinition(string className, ITypeReference typeReference)
        {
            // The last argument marks whether the type is the input or output of a service event.
            return new CustomTypeDefinition(className, typeReference, this, eventInputOutputIds.Contains(typeReference.Id));
        }
    }
}
