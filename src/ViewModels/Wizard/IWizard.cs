namespace MainApp.ViewModels.Wizard
{
	/// <summary>
	/// What a screen may set on the wizard that conducts it: its buttons and where it goes next.
	/// </summary>
	public interface IWizard
	{
		bool HasCancel { get; set; }
		bool HasNavigateBack { get; set; }
		bool HasNavigateNext { get; set; }
		bool CanNavigateNext { get; set; }
		bool HasFinish { get; set; }
		bool CanFinish { get; set; }
		bool FinishAsNavigateNext { get; set; }
		string FinishText { get; set; }

		void NextScreen ();
		void FinalScreen ();
	}

	/// <summary>
	/// A screen that is asked, before the wizard moves to it, whether it should be shown.
	/// </summary>
	public interface IWizardScreen
	{
		WizardNavigationResponse RequestNavigation { get; }
	}

	public enum WizardNavigationResponse
	{
		ShowThisScreen,
		SkipThisScreen,
		ShowFinalScreen,
		DoNothing
	}
}
