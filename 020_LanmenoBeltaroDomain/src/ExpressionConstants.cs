/*
 * Holds a shared string constant for the expression header.
 */
namespace Lanmeno.Beltaro.Domain
{
    public static class ExpressionConstants
    {
        public const string header = "BeltaroExpression";
    }
}
