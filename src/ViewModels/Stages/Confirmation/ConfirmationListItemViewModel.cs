/*
 * View model for one line of the confirmation summary. It holds the text shown for a single job
 * and raises change notification through Set when ItemText is replaced; the parameterless
 * constructor uses a placeholder.
 */
using Caliburn.Micro;
using MainApp.ViewModels.Wizard;

namespace MainApp.ViewModels.Stages.Confirmation
{
    public class ConfirmationListItemViewModel : Screen
    {
        // Vars ---------------------------

        private string _itemText = "Example";

        // Constructors ---------------------------

        public ConfirmationListItemViewModel() : this("Example") { }

        public ConfirmationListItemViewModel(string text)
        {
            _itemText = text;
        }

        //  Properties ---------------------------

        public string ItemText
        {
            get => _itemText;
            set { Set(ref _itemText, value); }
        }
    }
}
