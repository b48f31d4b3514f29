/*
 * Grid column definition that keeps the value and text delegates each row calls; passing getText
 * != null tells the base class whether a custom text delegate exists.
 */
using System;
using Common.UITelerik.Classes;
using Common.UITelerik.Interfaces;

namespace Common.UITelerik.Dialogs
{
    public class ObjectSelectorGridColumn : RadGridViewCustomColumn
    {
        public Delegate GetValue { get; }
        
        public Delegate GetText { get; }
        
        public ObjectSelectorGridColumn(Delegate getValue, string name, Type type, bool isReadOnly, string valuePath, string displayMemberPath, Delegate getText) 
            : base(name, type, isReadOnly, valuePath, displayMemberPath, getText != null)
        {
            GetValue = getValue;
            GetText = getText;
        }
    }
}
