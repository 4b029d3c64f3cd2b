/*
 * Resource name constants whose values equal their own identifiers through nameof.
 */
namespace Lanmeno.Beltaro.Domain
{
    internal static class ResourceNames
    {
        public const string Settings = nameof(Settings);
        public const string Parameters = nameof(Parameters);
        public const string System = nameof(System);
    }
}
