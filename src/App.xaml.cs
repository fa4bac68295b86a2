using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using MainApp.Views;

namespace MainApp
{
	/// <summary>
	/// The start: sets the program up through AppBootstrapper and shows the wizard in its window.
	/// </summary>
	public partial class App : Application
	{
		private readonly AppBootstrapper _bootstrapper = new AppBootstrapper ();

		protected override void OnStartup (StartupEventArgs e)
		{
			base.OnStartup (e);
			PlatformProvider.Current = new WpfPlatformProvider ();

			_bootstrapper.Start (e.Args, AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings ["RemovalPolicy"]);
			var wizard = _bootstrapper.CreateWizard ();

			var window = new WizardView { DataContext = wizard };
			((IViewAware)wizard).AttachView (window);
			((IActivate)wizard).ActivateAsync ();
			MainWindow = window;
			window.Show ();
		}

		protected override void OnExit (ExitEventArgs e)
		{
			_bootstrapper.Debugger?.Close ();
			base.OnExit (e);
		}

		/// <summary>
		/// Caliburn.Micro's hooks into WPF: work for the screens goes to the UI thread, and closing
		/// a view model closes its window.
		/// </summary>
		private class WpfPlatformProvider : DefaultPlatformProvider
		{
			public override void OnUIThread (System.Action action)
			{
				Current.Dispatcher.Invoke (action);
			}

			public override void BeginOnUIThread (System.Action action)
			{
				Current.Dispatcher.BeginInvoke (action);
			}

			public override Func<CancellationToken, Task> GetViewCloseAction (object viewModel, ICollection<object> views, bool? dialogResult)
			{
				return cancellationToken => {
					foreach (var window in views.OfType<Window> ())
						window.Close ();
					return Task.CompletedTask;
				};
			}
		}
	}
}
