/*
 * Immutable description of one grid column: header text, value type, read-only flag and optional
 * value and display binding paths. The constructor sets every value once; its name argument
 * becomes Header, both paths default to null and HasDisplayMember defaults to false.
 */
using System;

namespace Common.UITelerik.Classes
{
    public class RadGridViewCustomColumn
    {
        public string Header { get; }
        public Type Type { get; }
        public bool IsReadOnly { get; }
        public string ValuePath { get; }
        public string DisplayMemberPath { get; }
        public bool HasDisplayMember { get; }

        public RadGridViewCustomColumn(string name, Type type, bool isReadOnly, string valuePath = null, string displayMemberPath = null, bool hasDisplayMember = false)
        {
            Header = name;
            Type = type;
            IsReadOnly = isReadOnly;
            ValuePath = valuePath;
            DisplayMemberPath = displayMemberPath;
            HasDisplayMember = hasDisplayMember;
        }
    }
}
