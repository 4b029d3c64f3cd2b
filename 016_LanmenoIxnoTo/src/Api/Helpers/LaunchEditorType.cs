/*
 * Editor kinds to launch; None is listed first, so it is the enum's default value.
 */
namespace Lanmeno.IxnoTo.Api.Helpers
{
	internal enum LaunchEditorType
	{
		None,
		Expression,
		Text,
		List,
		Fields,
		Custom
	}
}
