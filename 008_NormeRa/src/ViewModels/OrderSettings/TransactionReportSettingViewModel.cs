/*
 * Wraps one ReportSpecificValue so that a view can edit its text under the name of its
 * TransactionReportSetting. Edits are kept in a local field and written to the entity only by
 * Save, which runs on every real change when saveChangesImmediately is set. A command lets the
 * user pick a ReportTextTemplate from the context and insert its text at a TextBox's caret.
 */
using System;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;

namespace NormeRa.ViewModels.OrderSettings
{
   public class TransactionReportSettingViewModel
   {
      private readonly IReport _report;
      private readonly TransactionReportSetting _transactionReportSetting;
      private readonly ISalesDataContext _context;
      private readonly bool _saveChangesImmediately;

      private ReportSpecificValue _entity;
      private string _value;
      private ICommand _insertTemplateTextCommand;

      /// <summary>
      /// The context may be null. In that case Save updates the entity but persists nothing.
      /// </summary>
      public TransactionReportSettingViewModel(ReportSpecificValue entity, IReport report, TransactionReportSetting transactionReportSetting, ISalesDataContext context, bool saveChangesImmediately)
      {
         if (entity == null)
         {
            throw new ArgumentNullException("entity");
         }
         if (report == null)
         {
            throw new ArgumentNullException("report");
         }
         if (transactionReportSetting == null)
         {
            throw new ArgumentNullException("transactionReportSetting");
         }

         _entity = entity;
         _report = report;
         _transactionReportSetting = transactionReportSetting;
         _context = context;
         _saveChangesImmediately = saveChangesImmediately;

         _value = entity.Value;
      }

      #region Public properties
      public IReport Report
      {
          get { return _report; }
      }
      public string Name
      {
          get { return _transactionReportSetting.Name; }
      }
      public string Value
      {
          get { return _value; }
          set
          {
              // Assigning an equal value returns early, so unchanged text never triggers a save.
              if (_value == value)
              {
                  return;
              }

              _value = value;

              if (_saveChangesImmediately )
              {
                  Save();
              }
          }
      }
      #endregion

      /// <summary>
      /// Save copies the local value onto the entity and persists it only when a context was given.
      /// </summary>
      public void Save()
      {
          _entity.Value = Value ;
          if (_context != null)
          {
              _context.SaveChanges();
          }
      }

      public ICommand InsertTemplateTextCommand
      {
          // The command is created on first access and then reused.
          get { return _insertTemplateTextCommand ?? (_insertTemplateTextCommand = new RelayCommand(InsertTemplateTextCommandExecuted, InsertTemplateTextCommandCanExecute)); }
      }

      private void InsertTemplateTextCommandExecuted(object param)
      {
         var textBox = (TextBox) param;

         // The caret is captured before Text is replaced, so the caret and selection set
         // afterwards are placed relative to the insertion point.
         var caretIndex = textBox.CaretIndex;
         // Templates are projected to an anonymous Name/Text type, and the selector displays the
         // Name column.
         var templates = _context.GetQuery<ReportTextTemplate>().Select(o => new { Name = o.Name, Text = o.Text }).ToList();
         var selected = Services.Get<IObjectSelector>().Show(null, templates, new string[] { "Name" }, null);
         if (selected != null && selected.Any())
         {
            // dynamic is used because the selected item is of the anonymous type built above.
            dynamic templateText = ((dynamic)selected.First()).Text;
            textBox.Text = textBox.Text.Insert(textBox.CaretIndex, templateText);
            textBox.Focus();

            // For example, with the caret at 5 and a template of length 4, the caret ends at 9 and
            // the selection covers positions 5 to 9, which is the inserted text.
            textBox.CaretIndex = caretIndex + templateText.Length;
            textBox.Select(caretIndex, templateText.Length);
         }
      }

      private bool InsertTemplateTextCommandCanExecute(object param)
      {
         // This guarantees that the cast in the execute method sees a TextBox.
         return param is TextBox;
      }
   }
}
