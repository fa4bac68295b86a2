/*
 * Holds the wizard screens in Items and keeps one active at a time. NavigateNext and NavigateBack
 * step by index and ask each IWizardScreen for RequestNavigation, then show it, skip past it or
 * jump to the last item. Items that are not wizard screens are always shown. Each change of active
 * item resets the button flags from the item's position, and screens may override them afterwards.
 * Finish and cancel raise Finished and then request closing.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

// ReSharper disable ArrangeAccessorOwnerBody

namespace MainApp.ViewModels.Wizard
{
	public class WizardViewModel : Conductor<Screen>.Collection.OneActive, IWizard
	{
		private bool _closing;

		public delegate void WizardFinishedEvent();
		public event WizardFinishedEvent Finished;

		private string _wizardTitle;
		public string WizardTitle
		{
			get => _wizardTitle;
			set => Set(ref _wizardTitle, value);
		}

		protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			await base.OnActivatedAsync(cancellationToken);

			// On first activation with no active item, the first screen is shown.
			if (ActiveItem == null && Items.Any())
			{
				await ActivateItemAsync(Items.First());
			}
		}

		protected override async Task ChangeActiveItemAsync (Screen newItem, bool closePrevious, CancellationToken cancellationToken)
		{
			// Worked example with three items: index 0 turns Back off, Next on and Finish off,
			// while index 2 turns Back on, Next off and Finish on. The flags are reset before the
			// base call activates the screen, so the screen's own activation can override them.
			var index = Items.IndexOf(newItem);
			CanNavigateBack = index > 0;
			HasNavigateBack = CanNavigateBack;
			CanNavigateNext = index + 1 < Items.Count;
			HasNavigateNext = CanNavigateNext;
			CanFinish = index + 1 == Items.Count;
			// FinishAsNavigateNext and FinishText are reset on every change, so one screen's
			// customisation does not carry over to the next.
			FinishAsNavigateNext = false;
			HasFinish = CanFinish;
			FinishText = "Finish";

			await base.ChangeActiveItemAsync(newItem, closePrevious, cancellationToken);
		}

		private bool _canNavigateBack = true;
		private bool _hasNavigateBack = true;
		private bool _canNavigateNext = true;
		private bool _hasNavigateNext = true;
		private bool _canCancel = true;
		private bool _hasCancel = true;
		private bool _canFinish = true;
		private bool _hasFinish = true;
		private string _finishText = "Finish";
		private bool _finishAsNavigateNext;

		public bool FinishAsNavigateNext
		{
			get => _finishAsNavigateNext;
			set => Set(ref _finishAsNavigateNext, value);
		}

		public bool CanNavigateBack
		{
			get => _canNavigateBack;
			set => Set(ref _canNavigateBack, value);
		}
		public bool HasNavigateBack
		{
			get => _hasNavigateBack;
			set => Set(ref _hasNavigateBack, value);
		}
		public bool CanNavigateNext
		{
			get => _canNavigateNext;
			set => Set(ref _canNavigateNext, value);
		}

		public bool HasNavigateNext
		{
			get => _hasNavigateNext;
			set => Set(ref _hasNavigateNext, value);
		}

		public bool CanCancel
		{
			get => _canCancel;
			set => Set(ref _canCancel, value);
		}

		public bool HasCancel
		{
			get => _hasCancel;
			set => Set(ref _hasCancel, value);
		}


		public bool CanFinish
		{
			get => _canFinish;
			set => Set(ref _canFinish, value);
		}


		public bool HasFinish
		{
			get => _hasFinish;
			set => Set(ref _hasFinish, value);
		}


		public string FinishText
		{
			get => _finishText;
			set => Set(ref _finishText, value);
		}


		/// <summary>
		/// This is a plain auto-property, so changing it raises no change notification.
		/// </summary>
		public bool CanResizeHeight
		{
			get;
			set;
		}

		public void NextScreen()
		{
			NavigateNext();
		}

		public void PreviousScreen()
		{
			NavigateBack();
		}

		public void FinalScreen()
		{
			// This jumps straight to the last item without asking any screen's RequestNavigation.
			ActivateItemAsync(Items.Last());
		}

		public void NavigateBack()
		{
			var currentIndex = Items.IndexOf(ActiveItem);

			// On the first screen, or when the active item is not in Items (index -1), nothing
			// happens.
			if (currentIndex > 0)
			{
				TryNavigateBack(currentIndex);
			}
		}

		private void TryNavigateBack(int index)
		{
			// Each Skip recurses one step further back; from index 3, if item 2 skips and item 1
			// shows, item 1 is activated.
			var previous = Items[index - 1];

			switch (previous)
			{
				case IWizardScreen wizardScreen:
				{
					// RequestNavigation is read at the moment of navigation, so a screen's getter
					// side effects, such as auto-selecting a disk, happen here.
					switch (wizardScreen.RequestNavigation)
					{
						case WizardNavigationResponse.ShowThisScreen:
							ActivateItemAsync(previous);
							break;
						case WizardNavigationResponse.SkipThisScreen:
							TryNavigateBack(index - 1);
							break;
						// ShowFinalScreen jumps to the last item even when moving backwards.
						case WizardNavigationResponse.ShowFinalScreen:
							ActivateItemAsync(Items.Last());
							break;
					}
					break;
				}
				default:
					ActivateItemAsync(previous);
					break;
			}
		}

		public void NavigateNext()
		{
			var currentIndex = Items.IndexOf(ActiveItem);

			TryNavigateNext(currentIndex);
		}

		private void TryNavigateNext(int index)
		{
			// This follows the same rules as TryNavigateBack, moving forward one index per skipped
			// screen.
			var next = Items[index + 1];

			switch (next)
			{
				case IWizardScreen wizardScreen:
				{
					switch (wizardScreen.RequestNavigation)
					{
						case WizardNavigationResponse.ShowThisScreen:
							ActivateItemAsync(next);
							break;
						case WizardNavigationResponse.SkipThisScreen:
							TryNavigateNext(index + 1);
							break;
						case WizardNavigationResponse.ShowFinalScreen:
							ActivateItemAsync(Items.Last());
							break;
					}
					break;
				}
				default:
					ActivateItemAsync(next);
					break;
			}
		}

		public void Finish()
		{
			// With FinishAsNavigateNext set, the Finish button acts as Next. Otherwise Finished is
			// raised before the close request, so handlers run even when CanCloseAsync holds the
			// close.
			if (FinishAsNavigateNext)
			{
				NavigateNext();
			}
			else
			{
				Finished?.Invoke();

				TryCloseAsync();
			}
		}

		public void WizardCancel()
		{
			// Cancel raises the same Finished event as Finish, so subscribers cannot tell the two
			// apart.
			Finished?.Invoke();

			TryCloseAsync();
		}

		/// <summary>
		/// While cancelling is disabled the returned task never completes, so the close request
		/// stays pending; Close sets _closing to bypass this.
		/// </summary>
		public override Task<bool> CanCloseAsync (CancellationToken cancellationToken = default)
		{
			if (_closing || CanCancel)
			{
				return base.CanCloseAsync(cancellationToken);
			}
			return new TaskCompletionSource<bool>().Task;
		}

		public void Close()
		{
			// _closing is never reset, so any later CanCloseAsync calls also pass straight
			// through.
			_closing = true;
			TryCloseAsync();
		}
	}
}
