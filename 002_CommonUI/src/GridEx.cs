/*
 * Attached properties that build a Grid's column and row definitions from short text and can place
 * its children into cells in order. Columns and Rows rebuild the definitions on every change and,
 * when AutoLayout is true, rerun the placement in UpdateLayout. AutoLayout itself runs placement
 * once the grid is initialized, again on Loaded, and on every layout pass in the designer.
 * Children marked with Preserve are skipped by placement and keep whatever Row and Column they
 * already have.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Common.UI
{
    public class GridEx
    {
        #region Columns prop

        public static readonly DependencyProperty ColumnsProperty =
                    DependencyProperty.RegisterAttached("Columns",
                                                        typeof(string),
                                                        typeof(GridEx),
                                                        new UIPropertyMetadata(null, OnColumnsChanged));

        public static string GetColumns(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnsProperty);
        }

        public static void SetColumns(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnsProperty, value);
        }

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid g = (Grid)d;
            // Existing columns are always removed first, so a null value leaves the grid with no
            // column definitions.
            g.ColumnDefinitions.Clear();
            string strCols = GetColumns(d);
            if (strCols == null)
                return;
            // Each comma-separated entry has the form "length [count [group]]". For example "auto,
            // 2* 3 g1, 100" gives an Auto column, three 2* columns in shared size group g1, and a
            // 100-pixel column.
            string[] colDefs = strCols.Split(new Char[] { ',' });

            foreach (string def in colDefs)
            {
                // Splitting on spaces with empty entries removed tolerates spaces after commas. An
                // entry with no tokens, such as one after a trailing comma, leaves ps empty, and
                // ps[0] throws IndexOutOfRangeException.
                string[] ps = def.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                GridLength ln = ParseGridLength(ps[0]);                
                int columnSpan = 1;
                string shGroup = string.Empty;
                // The count repeats the same definition; int.Parse throws on a non-number, and a
                // count of zero or less adds no column for that entry.
                if (ps.Length > 1) columnSpan = int.Parse(ps[1]);
                if (ps.Length > 2) shGroup = ps[2];
                for (int i = 0; i < columnSpan; i++)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = ln;
                    if (!string.IsNullOrEmpty(shGroup))
                        cd.SharedSizeGroup = shGroup;
                    g.ColumnDefinitions.Add(cd);
                }
            }
            // Placement reruns only when AutoLayout is already true; otherwise children keep their
            // current Grid.Row and Grid.Column values.
            if (GetAutoLayout(d))
                UpdateLayout(g);

        }
        #endregion

        #region Rows prop

        public static readonly DependencyProperty RowsProperty =
                    DependencyProperty.RegisterAttached("Rows",
                                                        typeof(string),
                                                        typeof(GridEx),
                                                        new UIPropertyMetadata(null, OnRowsChanged));

        public static string GetRows(DependencyObject obj)
        {
            return (string)obj.GetValue(RowsProperty);
        }

        public static void SetRows(DependencyObject obj, string value)
        {
            obj.SetValue(RowsProperty, value);
        }

        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid g = (Grid)d;
            // Mirrors OnColumnsChanged for rows: the entry format is the same, with the count
            // repeating a row height and the group setting SharedSizeGroup.
            g.RowDefinitions.Clear();
            string strCols = GetRows(d);
            if (strCols == null)
                return;
            string[] colDefs = strCols.Split(new Char[] { ',' });

            foreach (string def in colDefs)
            {
                string[] ps = def.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                GridLength ln = ParseGridLength(ps[0]);
                int rowSpan = 1;
                string shGroup = string.Empty;
                if (ps.Length > 1) rowSpan = int.Parse(ps[1]);
                if (ps.Length > 2) shGroup = ps[2];
                for (int i = 0; i < rowSpan; i++)
                {
                    RowDefinition cd = new RowDefinition();
                    cd.Height = ln;
                    if (!string.IsNullOrEmpty(shGroup))
                        cd.SharedSizeGroup = shGroup;
                    g.RowDefinitions.Add(cd);
                }
            }

            if (GetAutoLayout(d))
                UpdateLayout(g);

        }
        #endregion
        #region AutoLayout attached prop

        public static readonly DependencyProperty AutoLayoutProperty =
                    DependencyProperty.RegisterAttached("AutoLayout",
                                                        typeof(bool),
                                                        typeof(GridEx),
                                                        new UIPropertyMetadata(false, OnAutoLayoutChanged));

        public static bool GetAutoLayout(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoLayoutProperty);
        }

        public static void SetAutoLayout(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoLayoutProperty, value);
        }

        static void OnAutoLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = d as Grid;

            // have to use an event, since columns array has not been set yet, and InitializeComponent happens after constructor
            if (!grid.IsInitialized)
                grid.Initialized += new EventHandler(grid_Initialized);
            else
                UpdateLayout(grid);
            // Each change of AutoLayout, to true or to false, runs placement and adds another
            // Loaded handler that reruns it; the new value itself is not read here.
            grid.Loaded += (sender, e2) => UpdateLayout(grid);
            if (DesignerProperties.GetIsInDesignMode(grid))
            {
                // In design mode, placement also reruns after every layout pass of the grid.
                grid.LayoutUpdated += (sender, e2) => UpdateLayout(grid);
            }
        }

        /// <summary>
        /// Fills cells row by row. Each child without Preserve goes to the next cell, and the
        /// column index moves on by its ColumnSpan. The index wraps to the next row once it
        /// reaches or passes the column count. Missing rows are added with the last row's height, or
        /// 1* if the grid has none. With 3 columns, no rows, and spans 1, 2, 1, children land at
        /// (0,0), (0,1) and (1,0), and two 1* rows are added.
        /// </summary>
        private static void UpdateLayout(Grid grid)
        {
            int currentRow = 0;
            int nRows = grid.RowDefinitions.Count;
            int nCols = grid.ColumnDefinitions.Count;
            int currentColumn = 0;
            foreach (UIElement child in grid.Children)
            {
                // A preserved child uses no cell, so the column index does not move for it.
                if (GridEx.GetPreserve(child))
                    continue;
               
                // Rows are added one at a time, only when placement reaches one past the last
                // defined row, so existing row definitions are used before any are added.
                if (currentRow == nRows)
                {
                    RowDefinition newRowDef = new RowDefinition();
                    if (grid.RowDefinitions.Count > 0)
                    {
                        RowDefinition lastrow = grid.RowDefinitions.Last();
                        newRowDef.Height = lastrow.Height;
                    }
                    else
                        newRowDef.Height = new GridLength(1, GridUnitType.Star);
                    grid.RowDefinitions.Add(newRowDef);
                    nRows++;
                }
                Grid.SetRow(child, currentRow);
                Grid.SetColumn(child, currentColumn);

                currentColumn += Grid.GetColumnSpan(child);

                // With no column definitions nCols is 0, so this test is true for every child and
                // each one starts a new row in column 0.
                if (currentColumn >= nCols)
                {
                    currentColumn = 0;
                    currentRow++;
                }

            }
        }
        /// <summary>
        /// Runs the placement that OnAutoLayoutChanged deferred because the grid was not yet
        /// initialized.
        /// </summary>
        static void grid_Initialized(object sender, EventArgs e)
        {
            UpdateLayout(sender as Grid);
        }
        #endregion
        #region Preserve
        /// <summary>
        /// Marks a child that UpdateLayout must not move; it has no change callback, so setting it
        /// does not itself rerun placement.
        /// </summary>
        public static readonly DependencyProperty PreserveProperty =
                    DependencyProperty.RegisterAttached("Preserve",
                                                        typeof(bool),
                                                        typeof(GridEx),
                                                        new UIPropertyMetadata(false));

        public static bool GetPreserve(DependencyObject obj)
        {
            return (bool)obj.GetValue(PreserveProperty);
        }

        public static void SetPreserve(DependencyObject obj, bool value)
        {
            obj.SetValue(PreserveProperty, value);
        }
        #endregion

        /// <summary>
        /// Parses one length token. "auto" or "a" (lower case only) gives Auto; a trailing star
        /// gives a star size using the number before it, or 1 when there is none; anything else is
        /// a pixel size. Numbers use the invariant culture, so "1.5*" is 1.5 star in any locale,
        /// and a token that cannot be parsed throws FormatException.
        /// </summary>
        private static GridLength ParseGridLength(string parse)
        {
            if (parse == "auto" || parse == "a")
                return GridLength.Auto;
            else if (parse.EndsWith("*"))
            {
                string num = parse.TrimEnd(new char[] { '*' });
                return new GridLength(num == string.Empty ? 1 : 
                    double.Parse(num,CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            else
                return new GridLength(double.Parse(parse,CultureInfo.InvariantCulture), GridUnitType.Pixel);
        }
    }
}
