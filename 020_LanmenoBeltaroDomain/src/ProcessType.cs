using System.ComponentModel;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Defines the types of process that are available in Beltaro.
    /// </summary>
    public enum ProcessType
    {
        /// <summary>
        /// Beltaro Function
        /// </summary>
        Function,

        /// <summary>
        /// One-time setup
        /// </summary>
        [Description("One-time setup")]
        OneTimeSetUp,

        /// <summary>
        /// One-time teardown
        /// </summary>
        [Description("One-time teardown")]
        OneTimeTearDown,

        /// <summary>
        /// Setup
        /// </summary>
        [Description("Setup")]
        SetUp,

        /// <summary>
        /// Teardown
        /// </summary>
        [Description("Teardown")]
        TearDown,

        /// <summary>
        /// Test
        /// </summary>
        Test
    }
}
