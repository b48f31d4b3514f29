/*
 * Column list for the object selector grid. The non-generic abstract base lets code hold and
 * iterate columns without knowing the row type, and the generic subclass adds a typed Add.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Common.UITelerik.Classes;
using Common.UITelerik.Interfaces;

namespace Common.UITelerik.Dialogs
{
    public abstract class ObjectSelectorGridColumnList : List<ObjectSelectorGridColumn>
    {
        protected ObjectSelectorGridColumnList() : 
            base()
        {
        }
    }

    public class ObjectSelectorGridColumnList<TObject> : ObjectSelectorGridColumnList
    {
        public ObjectSelectorGridColumnList() : base()
        {
        }

        public void Add<TReturn>(Expression<Func<TObject, TReturn>> getValue, string name, bool isReadOnly = true, string valuePath = null, string displayMemberPath = null,
            Type columnType = null, Func<TObject, string> getText = null)
        {
            // The expression is compiled into a delegate once; without columnType the column takes
            // the expression's return type, so x => x.Count on an int property gives an int
            // column.
            base.Add(new ObjectSelectorGridColumn(getValue.Compile(), name, columnType ?? getValue.ReturnType, isReadOnly, valuePath, displayMemberPath, getText));
        }
    }
}
