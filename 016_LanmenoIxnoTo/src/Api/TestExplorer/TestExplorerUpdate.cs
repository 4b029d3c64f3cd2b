/*
 * Two update kinds, Add or Remove; Add is the default value.
 */
namespace Lanmeno.IxnoTo.Api.TestExplorer
{
    public enum TestExplorerUpdate
    {
        Add,
        Remove
    }
}
