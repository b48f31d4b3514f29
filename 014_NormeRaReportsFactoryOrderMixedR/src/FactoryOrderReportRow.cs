/*
 * Holds one line of the factory order report, built from a unit, together with a list of child
 * rows. The report merges rows by comparing GetGroupingString. That key covers the descriptive
 * fields plus each child's own key and amount. It leaves out the row's own Amount, GroupId,
 * StructureNumber and Padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;

namespace NormeRa.Reports.FactoryOrder.MixedReports
{
  public class FactoryOrderReportRow
  {
    public FactoryOrderReportRow(string groupName, string groupId, string category, Unit unit)
    {
      this.GroupName = groupName;
      this.GroupId = groupId;
      // Category is upper-cased with the current culture; a null category throws.
      this.Category = category.ToUpper();
      this.StructureNumber = unit.StructureNumber;
      // Room name and number come from the unit's own transaction. Units from different union
      // children therefore merge only when these values match.
      this.RoomName = unit.Transaction.Name;
      this.RoomNumber = unit.Transaction.TransactionNumber;
      this.UnitName = unit.Name;
      this.Handedness = unit.Handedness;
      // Each colour name is cut at its first ';', and the parts are joined with a comma; for
      // example "Oak;1" and "White" give "Oak, White".
      this.Colors = unit.DLTType == null ? "" : string.Join(", ", unit.DLTType.Colors.Select<Color, string>((Func<Color, string>) (o => o.Name.Split(';')[0])));
      this.Dimensions = unit.Dimensions.IsZero ? "" : unit.Dimensions.ToString();
      this.Amount = unit.CalculatedQty;
      // Only the text before the first '@' is kept; without an '@' the whole description stays.
      this.Description = unit.Description.Split('@')[0];
      this.Children = new List<FactoryOrderReportRow>();
    }

    public string GroupName { get; set; }

    public string GroupId { get; set; }

    public string RoomName { get; set; }

    public long RoomNumber { get; set; }

    public string Category { get; set; }

    public int StructureNumber { get; set; }

    public string UnitName { get; set; }

    public string Handedness { get; set; }

    public string Colors { get; set; }

    public string Dimensions { get; set; }

    public string Description { get; set; }

    public int Amount { get; set; }

    public int Padding { get; set; }

    public List<FactoryOrderReportRow> Children { get; private set; }

    public string GetGroupingString()
    {
      string str1 = string.Join("|", (object) this.GroupName, (object) this.RoomName, (object) this.RoomNumber, (object) this.Category, (object) this.UnitName, (object) this.Handedness, (object) this.Colors, (object) this.Dimensions, (object) this.Description);
      // Child keys are sorted so that the order of Children does not change the result; each child
      // key includes that child's Amount.
      IOrderedEnumerable<string> source = Enumerable.OrderBy<string, string>(Enumerable.Select<FactoryOrderReportRow, string>((IEnumerable<FactoryOrderReportRow>) this.Children, (Func<FactoryOrderReportRow, string>) (o => o.GetChildGroupingString())), (Func<string, string>) (o => o));
      string str2 = Environment.NewLine;
      string str3 = string.Join(Environment.NewLine, (IEnumerable<string>) source);
      // With no children, the key ends in a bare newline.
      return str1 + str2 + str3;
    }

    private string GetChildGroupingString()
    {
      // This recurses, so a child's key also nests the keys of its own children.
      return string.Join("|", (object)this.GetGroupingString(), (object)this.Amount);
    }
  }
}
