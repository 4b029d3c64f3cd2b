namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// Types shared by the TryCatch designer and the compiler.
    /// </summary>
    public class TryCatchShared
    {
        /// <summary>
        /// Which of the Catch and Finally paths follow the Try path.
        /// </summary>
        public enum TryCatchOption
        {
            TryCatch,
            TryFinally,
            TryCatchFinally
        }
    }
}
