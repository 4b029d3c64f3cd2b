namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// A property value that is an expression, evaluated at run time rather than used as it is.
	/// </summary>
	public interface IExpression
	{
	}
}
