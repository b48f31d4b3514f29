/*
 * Builds and exposes price rows and column descriptions, names the grouping property, offers
 * Refresh with a Refreshed event, and saves.
 */
using System;
using System.Collections.Generic;

namespace Common.Utils.Pricing
{
    public interface IPriceRowProvider
    {
        IEnumerable<IPriceRow> GenerateRows();
        IEnumerable<IColumnDescription> GetColumns();
        IEnumerable<IPriceRow> Rows { get; }
        string GroupPropertyName { get; }
        void Refresh();
        event EventHandler Refreshed;
        void Save();
    }
}
