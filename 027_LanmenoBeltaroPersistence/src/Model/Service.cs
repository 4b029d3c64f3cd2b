/*
 * Serializable service record holding its Id, Name and ServiceType, a nested ServiceData payload,
 * and Events and ServiceFunctions as string arrays.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class Service
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public ServiceData ServiceData { get; init; }
        public string ServiceType { get; init; }
        public string[] Events { get; init; }
        public string[] ServiceFunctions { get; init; }
    }
}
