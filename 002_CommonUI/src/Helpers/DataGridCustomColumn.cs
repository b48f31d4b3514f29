/*
 * Immutable bundle of values set once in the constructor: a callback that receives a
 * DataGridColumn to alter, a Type, and optional value and display-member paths with a flag. The
 * values are stored exactly as given, without checks.
 */
using System;
using System.Windows.Controls;

namespace Common.UI.Helpers
{
    public class DataGridCustomColumn
    {
        public Action<DataGridColumn> AlterColumn { get; }
        public Type Type { get; }
        public string ValuePath { get; }
        public string DisplayMemberPath { get; }
        public bool HasDisplayMember { get; }

        public DataGridCustomColumn(Action<DataGridColumn> alterColumn, Type type, string valuePath = null, string displayMemberPath = null, bool hasDisplayMember = false)
        {
            AlterColumn = alterColumn;
            Type = type;
            ValuePath = valuePath;
            DisplayMemberPath = displayMemberPath;
            HasDisplayMember = hasDisplayMember;
        }
    }
}
