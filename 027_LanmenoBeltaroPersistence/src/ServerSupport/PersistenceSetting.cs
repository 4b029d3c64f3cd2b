using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Extensions;

namespace Lanmeno.Beltaro.Persistence.ServerSupport;

/// <summary>
/// Immutable setting; WithValue returns a copy rather than changing this instance.
/// </summary>
public sealed class PersistenceSetting
{
    /// <summary>
    /// Kept private and used only to convert the string Value when ConvertValue is called.
    /// </summary>
    private readonly Type dotnetType;

    internal PersistenceSetting(string id, string name, string value, bool isSecret, string beltaroType, string solutionFileTypeId, Type dotnetType)
    {
        Id = id;
        Name = name;
        Value = value;
        IsSecret = isSecret;
        BeltaroType = beltaroType;
        SolutionFileTypeId = solutionFileTypeId;
        this.dotnetType = dotnetType;
    }

    public string Id { get; }
    public string Name { get; }
    public string Value { get; }
    public bool IsSecret { get; }
    public string BeltaroType { get; }
    internal string SolutionFileTypeId { get; }

    public PersistenceSetting WithValue(string value)
    {
        // Every other field is copied unchanged, including secrecy and type, so only the value
        // differs.
        return new PersistenceSetting(Id, Name, value, IsSecret, BeltaroType, SolutionFileTypeId, dotnetType);
    }

    public object? ConvertValue()
    {
        // Conversion runs on each call; Name is passed along with the value.
        return dotnetType.ConvertValue(Name, Value, false);
    }

    /// <summary>
    /// Creates a new persistence setting.
    /// </summary>
    /// <param name="solutionFileTypeId">The identifier of the solution file type to use.</param>
    /// <param name="id">The unique identifier of the persistence setting to create.</param>
    /// <param name="name">The name of the persistence setting to create.</param>
    /// <param name="defaultValue">The default value of the persistence setting to create, if any.</param>
    /// <param name="isSecret">A value indicating whether the persistence setting value is secret.</param>
    /// <returns>The new PersistenceSetting instance.</returns>
    public static PersistenceSetting Create(string solutionFileTypeId, string id, string name, string? defaultValue, bool isSecret)
    {
        // Construction goes through the factory, which sets BeltaroType and the .NET type that the
        // public members cannot supply.
        return PersistenceSettingFactory.Create(solutionFileTypeId, id, name, defaultValue, isSecret);
    }
}
