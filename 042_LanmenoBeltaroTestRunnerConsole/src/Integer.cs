namespace Lanmeno.Beltaro.TestRunner.Console
{
	/// <summary>
	/// A mutable integer held by reference, so one instance can be counted on and locked.
	/// </summary>
	internal class Integer
	{
		internal Integer(int value)
		{
			this.Value = value;
		}

		internal int Value { get; set; }
	}
}
