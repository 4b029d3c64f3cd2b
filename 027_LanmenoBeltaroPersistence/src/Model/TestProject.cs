/*
 * Serializable test project record: an Id, a Name and an array of Items strings.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class TestProject
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public string[] Items { get; init; }
    }
}
