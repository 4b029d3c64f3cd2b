namespace Lanmeno.Beltaro.Components.Standard.Types
{
    /// <summary>
    /// Versions the data of the list type.
    /// </summary>
    public class ListTypeFunctionUpdater
    {
        public static ListTypeFunctionUpdater Instance { get; } = new ListTypeFunctionUpdater();

        private ListTypeFunctionUpdater() { }

        /// <summary>
        /// The version of the list type's data, in XML schema date format (xs:date).
        /// </summary>
        public string CurrentVersion => "2017-01-01";
    }
}
