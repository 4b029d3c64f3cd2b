namespace Lanmeno.IxnoTo.UI.Portal
{
    /// <summary>
    /// What the portal hands the designer after a login.
    /// </summary>
    public sealed class Credentials
    {
        public string DisplayName { get; set; }

        public string ApiKey { get; set; }
    }
}
