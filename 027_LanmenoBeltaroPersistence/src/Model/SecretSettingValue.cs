namespace Lanmeno.Beltaro.Persistence.Model
{
    using System;

    /// <summary>
    /// Model to hold secret value data.
    /// </summary>
    [Serializable]
    public class SecretSettingValue
    {
        public string SettingId { get; set; }

        /// <summary>
        /// Stored in an INT column, with the value itself held as TEXT.
        /// </summary>
        public int CheckSum { get; set; }

        public string Value { get; set; }
    }
}
