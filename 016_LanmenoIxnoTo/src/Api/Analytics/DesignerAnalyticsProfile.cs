using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.VisualBasic.Devices;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics for profiles
	/// </summary>
	public static class DesignerAnalyticsProfile
	{
		#region Methods

		/// <summary>
		/// Register the designer profile for analytics
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="applicationVersion">The version of the application</param>
		/// <param name="userName">The user name</param>
		/// <param name="licenseId">The license</param>
		/// <param name="companyName">The company name</param>
		public static void RegisterDesignerProfile(this IDesignerAnalytics analytics, Version applicationVersion, string userName, string licenseId, string companyName)
			=> analytics.SetProfileProperties(("ScreenResolution", ScreenResolution()),
											  ("UserLanguage", new CultureInfo((int)GetUserDefaultLCID()).Name),
											  ("AppVersion", applicationVersion.ToString()),
											  ("OSVersion", OSFullName()),
											  ("OSBitness", Environment.Is64BitOperatingSystem ? "64" : "32"),
											  ("Name", userName ?? string.Empty),
											  ("LicenseId", licenseId ?? string.Empty),
											  ("LicenseUserName", userName ?? string.Empty),
											  ("LicenseCompanyName", companyName ?? string.Empty));

		/// <summary>
		/// Returns the user's default locale id as a Windows LCID, which is cast to int to build a
		/// CultureInfo whose Name gives the language tag. This call only exists on Windows.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern uint GetUserDefaultLCID();

		/// <summary>
		/// Works out the screen resolution
		/// </summary>
		/// <returns>The screen resolution</returns>
		private static string ScreenResolution() => SystemParameters.PrimaryScreenWidth + "x" + SystemParameters.PrimaryScreenHeight;

		/// <summary>
		/// Works out the OS
		/// </summary>
		/// <returns>The OS</returns>
		private static string OSFullName() => new ComputerInfo().OSFullName;

		#endregion
	}
}
