/*
 * Pairs a Group with an indent level and rebuilds the Display text whenever either one is set. A
 * null group shows as a dash.
 */
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class GroupWrapper
    {
        private Group _group;
        private int _indent;
        private string _display;

        public Group Group
        {
            get { return _group; }
            set
            {
                _group = value;
                UpdateDisplay();
            }
        }

        public int Indent
        {
            get { return _indent; }
            set
            {
                _indent = value;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// No change notification is raised, so bound views see a new Display only when they read
        /// it again.
        /// </summary>
        public string Display
        {
            get { return _display; }
            private set { _display = value; }
        }

        private void UpdateDisplay()
        {
            if (Group == null)
            {
                Display = "-";
                return;
            }

            // Example: Indent 2 and the name Pumps give two spaces followed by Pumps.
            Display = new string(' ', Indent) + Group.Name;
        }
    }
}
