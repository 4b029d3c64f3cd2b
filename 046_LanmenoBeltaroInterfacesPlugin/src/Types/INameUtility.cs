namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// Checks names and turns any text into a valid name.
    /// </summary>
    public interface INameUtility
    {
        string GetValidName(string name);

        bool IsNameValid(string name, out string errorMessage);
    }
}
