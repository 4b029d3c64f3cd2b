namespace Lanmeno.Beltaro.Domain.Expressions
{
    /// <summary>
    /// Status of an expression result.
    /// </summary>
    public enum ResultStatus
    {
        /// <summary>
        /// No result.
        /// </summary>
        NotCalculated,

        /// <summary>
        /// Expression evaluation was successful.
        /// </summary>
        Success,

        /// <summary>
        /// Expression evaluation failed.
        /// </summary>
        Failure
    }
}
