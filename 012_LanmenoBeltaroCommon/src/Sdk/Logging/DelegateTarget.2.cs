namespace Lanmeno.Beltaro.Common.SDK.Logging
{
	using NLog.Targets;
	using System;

	/// <summary>
	/// NLog target that passes each rendered log message to a callback.
	/// </summary>
	internal class DelegateTarget : MethodCallTargetBase
	{
		private Action<string> actionDelegate; // Delegate function that is trigerred when the logger logs a message

		/// <summary>
		/// Constructor to this class
		/// </summary>
		/// <param name="actionDelegate">Delegate function that is trigerred when the logger logs a message</param>
		/// <param name="parameterLayout">Parameter that contains the parameter layout expected by the logger</param>
		public DelegateTarget(Action<string> actionDelegate, string parameterLayout)
		{
			this.actionDelegate = actionDelegate;
			// There is exactly one parameter, so DoInvoke receives the rendered layout string at
			// parameters[0].
			Parameters.Add(new MethodCallParameter(parameterLayout));
		}

		/// <summary>
		/// Invoked when the logger logs a message
		/// </summary>
		protected override void DoInvoke(object[] parameters)
		{
			this.actionDelegate((string)parameters[0]);
		}
	}
}
