using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using MainApp.Jobs.Implementations;
using MainApp.Library;
using MainApp.Services;
using MainApp.ViewModels.Stages;
using MainApp.ViewModels.Wizard;
using RocketApp.Attributes;

namespace MainApp
{
	/// <summary>
	/// Sets the program up without touching WPF: the container that answers IoC, with every
	/// [Singleton] class registered as a singleton; the command-line switches; the wizard.
	/// </summary>
	public class AppBootstrapper
	{
		public SimpleContainer Container { get; } = new SimpleContainer ();

		internal LaunchDebugger Debugger { get; private set; }

		public AppBootstrapper ()
		{
			foreach (var type in LoadableTypes ().Where (t => t.GetCustomAttribute<SingletonAttribute> () != null))
				Container.RegisterSingleton (type, null, type);

			IoC.GetInstance = Container.GetInstance;
			IoC.GetAllInstances = type => Container.GetAllInstances (type, null);
			IoC.BuildUp = Container.BuildUp;
		}

		/// <summary>
		/// Applies the switches /restart, /debug and /editor, fills MetaService from the folder the
		/// program runs from, and queues the removal policy that the settings name, if any.
		/// </summary>
		public void Start (string[] args, string originDirectory, string removalPolicy)
		{
			bool Switch (string name) => args.Any (x => string.Equals (x, name, StringComparison.OrdinalIgnoreCase));

			GlobalState.RestartForcedByCommandLine = Switch ("/restart");

			var meta = IoC.Get<MetaService> ();
			meta.OriginDirectory = new DirectoryInfo (originDirectory);
			meta.OriginDriveLetter = meta.OriginDirectory.Root.FullName;
			if (Switch ("/editor"))
				meta.LaunchMode = DriveGuideMode.InEditor;

			Debugger = new LaunchDebugger (Switch ("/debug"));
			Debugger.WriteLine ("Command line: " + string.Join (" ", args));
			Debugger.WriteLine ("Launch mode: " + meta.LaunchMode);
			Debugger.Flush ();

			if (removalPolicy != null) {
				var known = Enum.TryParse (removalPolicy, out PolicyValue policy) && Enum.IsDefined (typeof (PolicyValue), policy);
				IoC.Get<JobsService> ().Add (new PolicyChangeJob { Policy = known ? policy : PolicyValue.ConfigError });
			}
		}

		/// <summary>
		/// The wizard with its eight screens in order; the last one, Cancelled, is the error screen.
		/// </summary>
		public WizardViewModel CreateWizard ()
		{
			var wizard = new WizardViewModel { WizardTitle = "Drive Setup" };
			wizard.Items.AddRange (new Screen[] {
				new IntroductionViewModel (wizard),
				new ChooseDiskViewModel (wizard),
				new FormatChoiceViewModel (wizard),
				new AcronisChoiceViewModel (wizard),
				new ConfirmationViewModel (wizard),
				new ProgressViewModel (wizard),
				new FinishedViewModel (wizard),
				new CancelledViewModel (wizard)
			});
			return wizard;
		}

		/// <summary>
		/// The program's types; where a type's base can't be loaded (WPF off Windows), the others.
		/// </summary>
		private static Type[] LoadableTypes ()
		{
			try {
				return typeof (AppBootstrapper).Assembly.GetTypes ();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where (t => t != null).ToArray ();
			}
		}
	}
}
