using Lanmeno.IxnoTo.Process.Controls.WelcomePageControl.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace Lanmeno.IxnoTo.Process.Controls.WelcomePageControl
{
	public partial class WelcomePageControl : UserControl
	{
		public WelcomePageControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before the view model becomes the data context, so
		/// bindings resolve against it.
		/// </summary>
		public WelcomePageControl(MainViewController controller) : this()
		{
			// Set the an instance of the view model as the data context
			DataContext = new ControlViewModel(controller);
		}
	}
}
