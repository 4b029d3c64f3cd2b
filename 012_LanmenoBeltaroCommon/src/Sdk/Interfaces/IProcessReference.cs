/*
 * Describes a process by id and name, input and output type references, and validity.
 */
using System;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces
{
    public interface IProcessReference
    {
        Guid Id { get; }
        string Name { get; }
        ITypeReference Input { get; }
        ITypeReference Output { get; }
        bool IsValid { get; }
    }
}
