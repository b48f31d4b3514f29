using System.Windows.Forms;

namespace Common.UI.ServiceLocator.Impl
{
    /// <summary>
    /// Implementation of IFileChooser.
    /// </summary>
    public class FileChooser : IFileChooser
    {
        #region IFileChooser
        /// <summary>
        /// Opens the OpenFileDialog with default or custom filter and returns its result.
        /// </summary>
        /// <param name="filter">Custom filter. If null or empty, it will be reset to "All Files (*.*)|*.*".</param>
        /// <returns>Selected file path or null if the user has cancelled the operation.</returns>
        public string ChooseFile(string filter = null)
        {
            // An empty filter is replaced because the dialog would otherwise show no file types to
            // choose.
            if (string.IsNullOrEmpty(filter))
                filter = "All Files (*.*)|*.*";

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filter;
            // Any result other than OK, including closing the dialog, counts as cancelled and
            // gives null.
            if (dlg.ShowDialog() == DialogResult.OK)
                return dlg.FileName;

            return null;
        }

        /// <summary>
        /// Opens the FolderBrowserDialog and returns its result.
        /// </summary>
        /// <returns>Selected directory path or null if the user has cancelled the operation.</returns>
        public string ChooseFolder()
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // Only OK returns a path; cancelling or closing yields null rather than an empty
            // string.
            if (dlg.ShowDialog() == DialogResult.OK)
                return dlg.SelectedPath;

            return null;
        }

        /// <summary>
        /// Opens the SaveFileDialog with default or custom filter and returns its result.
        /// </summary>
        /// <param name="filter">Custom filter. If null or empty, it will be reset to "All Files (*.*)|*.*".</param>
        /// <returns>Selected file path or null if the user has cancelled the operation.</returns>
        public string SaveAs(string filter)
        {
            // Same default filter as ChooseFile so both pickers behave alike when no filter is
            // given.
            if (string.IsNullOrEmpty(filter))
                filter = "All Files (*.*)|*.*";

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = filter;
            // Any result other than OK gives null.
            if (dlg.ShowDialog() == DialogResult.OK)
                return dlg.FileName;

            return null;
        }
        #endregion
    }
}
