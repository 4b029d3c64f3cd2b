namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// Types shared by the DoWhile designer, its code generator and the generated code.
    /// </summary>
    public class DoWhileShared
    {
        /// <summary>
        /// When the loop condition is tested.
        /// </summary>
        public enum DoWhileConditionType
        {
            /// <summary>
            /// The condition is tested before each pass, so the loop may not run at all.
            /// </summary>
            Before,

            /// <summary>
            /// The condition is tested after each pass, so the loop runs at least once.
            /// </summary>
            After
        }
    }
}
