/*
 * Names the four setup operations the installer can be asked to perform.
 */
namespace Lanmeno.Beltaro.BeltaroInstallerGui
{
    public enum RequestedAction
    {
        Install,
        Modify,
        Update,
        Uninstall
    }
}
