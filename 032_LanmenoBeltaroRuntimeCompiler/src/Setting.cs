/*
 * Converts one domain setting into the type name, property identifier and default-value code that
 * the generated settings code uses.
 */
using System;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;
using DomainSetting = Lanmeno.Beltaro.Domain.Setting;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Setting : CodeItem<DomainSetting>
    {
        public Setting(DomainSetting domainSetting, TypeResolver typeResolver) : base(domainSetting)
        {
            if (typeResolver == null)
                throw new ArgumentNullException(nameof(typeResolver));
            // Only settings with a compiled type reference are accepted; a null setting or a null
            // type reference also fails this check.
            if (domainSetting?.TypeReference?.IsCompiled != true)
                throw new Exception($"Setting \"{domainSetting.Name}\" must have a compiled type.");

            TypeName = typeResolver.GetCodeTypeName(domainSetting.TypeReference);
            PropertyName = SyntaxHelpers.CreateValidIdentifier(Name);
            // Value is source text for the default value, produced by the type reference.
            Value = domainSetting.TypeReference.CreateCodeValue(typeResolver, domainSetting.DefaultValue);
        }

        public string TypeName { get; }

        public string PropertyName { get; }

        public string Value { get; }
    }
}
