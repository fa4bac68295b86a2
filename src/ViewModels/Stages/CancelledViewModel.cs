/*
 * Final wizard stage shown after the run is abandoned. On activation it hides every navigation
 * button except Finish, relabels it Close, shows the error text stored in GlobalState and submits
 * usage data with false. Finishing the wizard ends the process with exit code 0. The Finished
 * handler is attached on activation and removed on deactivation, so it only fires while this
 * screen is active.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Library.Native;
using MainApp.Services;
using MainApp.ViewModels.Wizard;
using Storage;
using Usage;

namespace MainApp.ViewModels.Stages
{
    public class CancelledViewModel : Screen
    {
        readonly IWizard _wizard;
        readonly UsageDataService _usage;

        string _errorDescription = "Error message here...";

        //   Constructors


        public CancelledViewModel() : this(null) { }

        public CancelledViewModel(IWizard wizard)
        {
            _wizard = wizard;
            _usage = IoC.Get<UsageDataService>();
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            // Only Finish stays visible and enabled, so closing is the user's one way off this
            // screen.
            _wizard.HasCancel = false;
            _wizard.HasNavigateBack = false;
            _wizard.HasNavigateNext = false;
            _wizard.HasFinish = true;
            _wizard.CanFinish = true;

            _wizard.FinishText = Properties.Resources.WizardButtonClose;

            ((WizardViewModel)_wizard).Finished += OnWizardFinished;

            ErrorDescription = GlobalState.ErrorDescription;


            // Passes false, whereas the finished screen passes true; nothing is submitted when
            // _usage is null.
            _usage?.Submit(false);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
            ((WizardViewModel)_wizard).Finished -= OnWizardFinished;
        }

        private void OnWizardFinished()
        {
            // Ends the process directly with Environment.Exit instead of going through the WPF
            // application's Shutdown.
            Environment.Exit(0);
        }


        //  Properties ---------------------------

        public string ErrorDescription
        {
            get => _errorDescription;
            set { Set(ref _errorDescription, value); }
        }
    }
}
