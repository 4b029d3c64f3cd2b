/*
 * Contract for storing a secret value under a given name.
 */
namespace Lanmeno.Beltaro.Persistence
{
    public interface ISecretSaver
    {
        void Save(string name, string value);
    }
}
