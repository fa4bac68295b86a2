using System;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using RocketApp.Attributes;

namespace MainApp
{
	/// <summary>
	/// Sets the program up without touching WPF: the container that answers IoC, with every
	/// [Singleton] class registered as a singleton.
	/// </summary>
	public class AppBootstrapper
	{
		public SimpleContainer Container { get; } = new SimpleContainer ();

		public AppBootstrapper ()
		{
			foreach (var type in LoadableTypes ().Where (t => t.GetCustomAttribute<SingletonAttribute> () != null))
				Container.RegisterSingleton (type, null, type);

			IoC.GetInstance = Container.GetInstance;
			IoC.GetAllInstances = type => Container.GetAllInstances (type, null);
			IoC.BuildUp = Container.BuildUp;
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
