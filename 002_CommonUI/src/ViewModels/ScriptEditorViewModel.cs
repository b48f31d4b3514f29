/*
 * Backs an editor in which the user writes a Python script held in an AvalonEdit TextDocument,
 * with optional test runs. When the test button is shown, OkCommand first runs the script silently
 * and only on success copies the text into Result and calls Close. A failed run shows an error
 * dialog and keeps the editor open. CancelCommand sets Result to null and calls Close. Test runs
 * go through the static RunScript, which executes the script via PythonRunner with variables from
 * CreateDummyParametersFunc and reports results or errors through the IMessage service unless
 * silent.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;

using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.Utils;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using Tomers.WPF.Localization;

namespace Common.UI.ViewModels
{
    public class ScriptEditorViewModel : ViewModelBase
    {
        private readonly string _display = string.Empty;

        private string _text1 = string.Empty;
        private ICommand _cancelCommand;
        private ICommand _okCommand;
        private ICommand _openScriptSyntaxHelpCommand;
        private string _result;
        private TextDocument _document;
        private ICommand _testScriptCommand;
        /// <summary>
        /// Defaults to true, unlike ShowTestButton, which stays false unless the second constructor
        /// sets it.
        /// </summary>
        private bool _showOkCancelButtons = true;
        private bool _showTestButton;
        private string _text2;
        private bool _isReadOnly;

        public ScriptEditorViewModel(string script)
        {
            IsReadOnly = false;
            // A null script becomes an empty document, so Document and its Text are not null after
            // construction.
            Document = new TextDocument(script ?? "");
            Text1 = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.Text1", "Text", "Please enter python script:");
        }

        /// <summary>
        /// Chains to the text-only constructor, then adds the parameter factory that test runs call
        /// and the test button flag.
        /// </summary>
        public ScriptEditorViewModel(string script, Func<Dictionary<string, object>> createDummyParametersFunc, bool showTestButton)
            : this(script)
        {
            this.CreateDummyParametersFunc = createDummyParametersFunc;
            this.ShowTestButton = showTestButton;
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.Title", "Text", "Script Editor");
        /// <summary>
        /// Compares against the empty string only, so a whitespace-only script does not count as
        /// empty here, unlike in TestScriptCommandCanExecute and RunScript.
        /// </summary>
        public bool ScriptIsEmpty => Document.Text == "";

        public string Text2
        {
            get { return _text2; }
            set
            {
                _text2 = value;
                OnPropertyChanged("Text2");
            }
        }

        public string Text1
        {
            get { return _text1; }
            set
            {
                _text1 = value;
                OnPropertyChanged("Text1");
            }
        }

        public string Result
        {
            get { return _result; }
            set
            {
                // Trimming happens on set, so Result never keeps leading or trailing whitespace.
                // Null is kept as is and serves as the cancel marker.
                if (value != null)
                {
                    value = value.Trim();
                }
                _result = value;
                OnPropertyChanged("Result");
            }
        }


        public bool ShowTestButton
        {
            get { return _showTestButton; }
            set
            {
                _showTestButton = value;
                OnPropertyChanged("ShowTestButton");
            }
        }

        public bool ShowOkCancelButtons
        {
            get { return _showOkCancelButtons; }
            set
            {
                _showOkCancelButtons = value;
                OnPropertyChanged("ShowOkCancelButtons");
            }
        }

        public TextDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                OnPropertyChanged("Document");
            }
        }
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// TestScript calls this unconditionally, so it must be set whenever ShowTestButton is
        /// true. The first constructor leaves it null.
        /// </summary>
        public Func<Dictionary<string, object>> CreateDummyParametersFunc { get; set; }

        /// <summary>
        /// OkCommand
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(OkCommandExecuted, OkCommandCanExecute));

        public void OkCommandExecuted(object param)
        {
            // Without a test button the script is accepted unchecked. With one, a silent test must
            // succeed, so any error during the run blocks saving.
            if (!ShowTestButton || (ShowTestButton && TestScript(true)))
            {
                this.SetResult();
                this.Close();
            }
            else
            {
                var messageTest = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.ErrorInScriptFixPlease",
                    "Text", "There is an error in your script - correct it before saving, please");

                Services.Get<IMessage>().ShowDialog(messageTest);
            }
        }

        /// <summary>
        /// Copies the current document text into Result, which the Result setter trims.
        /// </summary>
        public void SetResult()
        {
            this.Result = this.Document.Text;
        }

        private bool OkCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// CancelCommand
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute));

        private void CancelCommandExecuted(object param)
        {
            // A null Result marks a cancel, whereas an accepted empty script gives an empty
            // string.
            this.Result = null;
            this.Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Test
        /// </summary>
        public ICommand TestScriptCommand => _testScriptCommand ?? (_testScriptCommand = new RelayCommand(TestScriptCommandExecuted, TestScriptCommandCanExecute));

        public void TestScriptCommandExecuted(object param)
        {
            this.TestScript(false);
        }

        private bool TestScriptCommandCanExecute(object param)
        {
            // Disabled whenever the test button is hidden, and also while the script is blank or
            // whitespace, which RunScript would reject anyway.
            if (!ShowTestButton)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(Document.Text);
        }

        public bool TestScript(bool silent)
        {
            // Fresh variables are built on every test run.
            var dummyParameters = CreateDummyParametersFunc();
            // This out variable fixes TResult to double for RunScript; the returned value itself
            // is discarded.
            double dummyResult;

            return RunScript(Document.Text, dummyParameters, silent, out dummyResult);
        }

        /// <summary>
        /// Returns true only when the script ran without throwing, and result stays
        /// default(TResult) on every failure path. Non-silent runs show either the variable values
        /// with the result, or an error message.
        /// </summary>
        public static bool RunScript<TResult>(string script, Dictionary<string, object> variables, bool silent, out TResult result)
        {
            result = default;

            // Blank or whitespace scripts fail without running and without any message, even when
            // not silent.
            if (string.IsNullOrWhiteSpace(script))
            {
                return false;
            }

            try
            {
                result = PythonRunner.RunScript<TResult>(script, variables);
                if (!silent)
                {
                    var messageTestResultText1 = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.TestResultText1", "Text",
                        "Script was run with the following variable values:");
                    var messageTestResultText2 = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.TestResultText2", "Text",
                        "Script result:");

                    string sResult;

                    // Doubles are formatted with the current culture; for example, 2.5 shows as
                    // 2,5 under a comma-decimal culture. Other types use their plain ToString.
                    if (typeof(TResult) == typeof(double))
                    {
                        sResult = ((double) (object) result).ToString(CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        sResult = result.ToString();
                    }

                    // Example: variables a=1 and b=2 with result 3 give the first heading, then
                    // lines "    a: 1" and "    b: 2", a blank line, the result heading and 3.
                    var message =
                        messageTestResultText1 + Environment.NewLine +
                        string.Join(Environment.NewLine, variables.Select(o => string.Format(CultureInfo.CurrentCulture,"    {0}: {1}", o.Key,o.Value) )) + Environment.NewLine + Environment.NewLine +
                        messageTestResultText2 + Environment.NewLine + sResult;

                    Services.Get<IMessage>().ShowDialog(message);
                }
                return true;
            }
            catch (InvalidOperationException ex)
            {
                if (!silent)
                {
                    var messageError = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.ErrorInScript", "Text",
                        "An error occurred when running the script:");

                    // Shows the inner exception's message when one exists, otherwise the
                    // exception's own message.
                    Services.Get<IMessage>().ShowDialog(messageError + Environment.NewLine + (ex.InnerException ?? ex).Message);
                }

                return false;
            }
            catch (SqlException ex)
            {
                if (!silent)
                {
                    var messageError = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.ErrorInScript", "Text",
                        "An error occurred when running the script:");

                    Services.Get<IMessage>().ShowDialog(messageError + Environment.NewLine + (ex.InnerException ?? ex).Message);
                }

                return false;
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    var type = ex.GetType();
                    if (type.FullName == "Microsoft.Scripting.SyntaxErrorException")
                    {
                        var line = (int) type.GetProperty("Line").GetValue(ex, null);
                        var column = (int) type.GetProperty("Column").GetValue(ex, null);

                        var message = "{0}, at line {1}, column {2}".FormatEx(ex.Message, line, column);
                        var messageError = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.ErrorInScript", "Text",
                            "An error occurred when running the script:");

                        Services.Get<IMessage>().ShowDialog(messageError + Environment.NewLine + message);
                    }
                    else if (type.FullName.StartsWith("IronPython."))
                    {
                        var messageError = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.ErrorInScript", "Text",
                            "An error occurred when running the script:");

                        Services.Get<IMessage>().ShowDialog(messageError + Environment.NewLine + PythonRunner.FormatException(ex));
                    }
                    else
                    {
                        var messageError = LanguageDictionary.Current.Translate<string>("Loc.Common.ScriptEditor.ErrorInScript", "Text",
                            "An error occurred when running the script:");

                        Services.Get<IMessage>().ShowDialog(messageError + Environment.NewLine + ex);
                    }
                }

                // Every caught exception, shown or not, ends in a false return, which
                // OkCommandExecuted turns into its own error dialog.
                return false;
            }
        }

        /// <summary>
        /// OpenScriptHelpCommand
        /// </summary>
        public ICommand OpenScriptHelpCommand => _openScriptSyntaxHelpCommand ??
                                                 (_openScriptSyntaxHelpCommand = new RelayCommand(OpenScriptHelpCommand_Executed));

        private void OpenScriptHelpCommand_Executed(object param)
        {
            // Opens the online scripting help in the default handler only when no HelpViewModel
            // instance exists.
            if (!HelpViewModel.InstanceExists)
            {
                Process.Start("http://help.example/display/scripting");
            }
        }

        /// <summary>
        /// Returns the live document text, untrimmed, unlike Result.
        /// </summary>
        public string GetScript()
        {
            return Document.Text;
        }
    }
}
