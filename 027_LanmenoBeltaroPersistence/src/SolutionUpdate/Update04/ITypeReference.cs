namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update04;

/// <summary>
/// The type references of the version 4 update, frozen as the solution files of that version
/// wrote them: a compiled type, a Beltaro object, a structured (record) type or a list. Being this
/// update's own type, it stays as it is when the plugin interface's type references change.
/// </summary>
internal interface ITypeReference
{
}
