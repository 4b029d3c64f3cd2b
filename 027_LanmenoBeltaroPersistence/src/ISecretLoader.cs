/*
 * Contract for retrieving a stored secret value by its name.
 */
namespace Lanmeno.Beltaro.Persistence
{
    public interface ISecretLoader
    {
        string Load(string name);
    }
}
