// Stand-in for the DevExpress grid and its exporter (see Controls.cs). The grid draws a table from a
// DataTable; XLS goes through NPOI and PDF through PdfPig.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;
using NPOI.HSSF.UserModel;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DevExpress.Web.Data
{
    /// <summary>
    /// Imitates the DevExpress grid with a table built in PreRender from a DataTable DataSource,
    /// raising the unbound-data and cell-prepared events as it goes. The edited row index lives in
    /// view state. A postback argument whose first letter is C, E, U or X becomes a custom
    /// callback, the start of an edit, a row update or a cancel. The exporter takes the grid's
    /// shown text lines, so every export matches the screen's formatting.
    /// </summary>
    public class ASPxDataUpdatingEventArgs : CancelEventArgs
    {
        public OrderedDictionary Keys { get; } = new OrderedDictionary();
        public OrderedDictionary NewValues { get; } = new OrderedDictionary();
        public OrderedDictionary OldValues { get; } = new OrderedDictionary();
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public class GridViewDataTextColumn
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public UnboundColumnType UnboundType { get; set; }
    }

    public class ASPxGridViewColumnDataEventArgs : EventArgs
    {
        readonly DataRow row;
        internal ASPxGridViewColumnDataEventArgs(GridViewDataTextColumn column, DataRow row) { Column = column; this.row = row; }
        public GridViewDataTextColumn Column { get; }
        public object Value { get; set; }
        public object GetListSourceFieldValue(string fieldName) => row[fieldName];
    }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        readonly DataRow row;
        internal ASPxGridViewTableDataCellEventArgs(int visibleIndex, GridViewDataTextColumn column, object value, DataRow row, TableCell cell)
        {
            VisibleIndex = visibleIndex; DataColumn = column; CellValue = value; this.row = row; Cell = cell;
        }
        public int VisibleIndex { get; }
        public GridViewDataTextColumn DataColumn { get; }
        public object CellValue { get; }
        public TableCell Cell { get; }
        public object GetValue(string fieldName) => row[fieldName];
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) => Parameters = parameters;
        public string Parameters { get; }
    }

    public class ASPxGridViewEditorEventArgs : EventArgs
    {
        public ASPxGridViewEditorEventArgs(GridViewDataTextColumn column, ASPxTextBox editor) { Column = column; Editor = editor; }
        public GridViewDataTextColumn Column { get; }
        public ASPxTextBox Editor { get; }
    }

    [ParseChildren(true)]
    public class ASPxGridView : WebControl, INamingContainer, IPostBackEventHandler
    {
        DataTable table;

        public ASPxGridView() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewDataTextColumn> Columns { get; } = new List<GridViewDataTextColumn>();
        public string KeyFieldName { get; set; }
        public object DataSource { get; set; }
        public event EventHandler<ASPxGridViewColumnDataEventArgs> CustomUnboundColumnData;
        public event EventHandler<ASPxGridViewTableDataCellEventArgs> HtmlDataCellPrepared;
        public event EventHandler<ASPxGridViewCustomCallbackEventArgs> CustomCallback;
        public event EventHandler<ASPxGridViewEditorEventArgs> CellEditorInitialize;
        public event EventHandler<ASPxDataUpdatingEventArgs> RowUpdating;

        int EditingIndex { get => (int?)ViewState["EditingIndex"] ?? -1; set => ViewState["EditingIndex"] = value; }

        /// <summary>The bound rows; a request that has none raises DataBinding to get them.</summary>
        DataTable Rows
        {
            get
            {
                if (table == null)
                    DataBind();
                return table;
            }
        }

        public override void DataBind()
        {
            base.DataBind();
            table = (DataTable)DataSource;
        }

        public void CancelEdit() => EditingIndex = -1;

        public object GetRowValues(int visibleIndex, string fieldName) => Rows.Rows[visibleIndex][fieldName];

        object Value(int visibleIndex, GridViewDataTextColumn column)
        {
            var row = Rows.Rows[visibleIndex];
            if (column.UnboundType == UnboundColumnType.Bound)
                return row[column.FieldName];
            var e = new ASPxGridViewColumnDataEventArgs(column, row);
            CustomUnboundColumnData?.Invoke(this, e);
            return e.Value;
        }

        /// <summary>
        /// Decimals always show two places in the invariant culture, so 12.5 shows as 12.50.
        /// DevExpress instead formats cells by the column's display format or by default
        /// formatting.
        /// </summary>
        static string Text(object value) => value is decimal amount ? amount.ToString("0.00", CultureInfo.InvariantCulture) : value.ToString();

        /// <summary>An editor is read-only until CellEditorInitialize opens it.</summary>
        ASPxTextBox Editor(int visibleIndex, GridViewDataTextColumn column)
        {
            // Unlike DevExpress, where an edited row's bound columns are editable by default, no
            // column here can be changed unless a CellEditorInitialize handler clears ReadOnly.
            var editor = new ASPxTextBox { ID = "e" + column.FieldName, Columns = 8, ReadOnly = true, Text = Text(Value(visibleIndex, column)) };
            CellEditorInitialize?.Invoke(this, new ASPxGridViewEditorEventArgs(column, editor));
            return editor;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            var argument = eventArgument.Substring(1);
            switch (eventArgument[0])
            {
                case 'C':
                    CustomCallback?.Invoke(this, new ASPxGridViewCustomCallbackEventArgs(argument));
                    break;
                case 'E':
                    EditingIndex = int.Parse(argument);
                    break;
                case 'U':
                    var index = EditingIndex;
                    var e = new ASPxDataUpdatingEventArgs();
                    e.Keys[KeyFieldName] = GetRowValues(index, KeyFieldName);
                    foreach (var column in Columns.Where(c => c.UnboundType == UnboundColumnType.Bound))
                    {
                        if (Editor(index, column).ReadOnly)
                            continue;
                        // The mask keeps the digits and the decimal symbol; an empty editor has no value.
                        var text = Regex.Replace(Page.Request.Form[UniqueID + IdSeparator + "e" + column.FieldName] ?? "", @"[^\d.]", "");
                        // Each editable bound column gets a decimal or null whatever its data
                        // type, where DevExpress passes the editor's own typed value. For the text
                        // "$ 2,500.50" the replace leaves "2500.50", and the added "0" turns ".5"
                        // into "0.5".
                        e.NewValues[column.FieldName] = text == "" ? null : (object)decimal.Parse("0" + text, CultureInfo.InvariantCulture);
                        e.OldValues[column.FieldName] = GetRowValues(index, column.FieldName);
                    }
                    RowUpdating?.Invoke(this, e);
                    table = null;
                    break;
                case 'X':
                    CancelEdit();
                    break;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Client.Register(this);
            // The cells are in the control tree before the page sees them, so that their ClientIDs hold.
            var grid = new Table { CellPadding = 4, GridLines = GridLines.Both, EnableViewState = false };
            Controls.Clear();
            Controls.Add(grid);
            var header = new TableRow();
            grid.Rows.Add(header);
            foreach (var column in Columns)
                header.Cells.Add(new TableHeaderCell { Text = HttpUtility.HtmlEncode(column.Caption ?? column.FieldName) });
            for (int i = 0; i < Rows.Rows.Count; i++)
            {
                var row = new TableRow();
                grid.Rows.Add(row);
                foreach (var column in Columns)
                {
                    var cell = new TableCell { ID = string.Format("c{0}_{1}", i, Columns.IndexOf(column)) };
                    row.Cells.Add(cell);
                    if (i == EditingIndex && column.UnboundType == UnboundColumnType.Bound)
                    {
                        cell.Controls.Add(Editor(i, column));
                        continue;
                    }
                    var value = Value(i, column);
                    cell.Text = HttpUtility.HtmlEncode(Text(value));
                    if (i != EditingIndex)
                        HtmlDataCellPrepared?.Invoke(this, new ASPxGridViewTableDataCellEventArgs(i, column, value, Rows.Rows[i], cell));
                }
            }
        }

        /// <summary>The captions, then a line of shown values per row.</summary>
        internal List<string[]> Lines()
        {
            var lines = new List<string[]> { Columns.Select(c => c.Caption ?? c.FieldName).ToArray() };
            for (int i = 0; i < Rows.Rows.Count; i++)
                lines.Add(Columns.Select(c => Text(Value(i, c))).ToArray());
            return lines;
        }
    }
}

namespace DevExpress.Web.ASPxGridView.Export
{
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }
        public string FileName { get; set; }

        List<string[]> Lines() => ((ASPxGridView)NamingContainer.FindControl(GridViewID)).Lines();

        public void WriteCsvToResponse() =>
            Send("csv", "text/csv", Encoding.UTF8.GetBytes(string.Join("\r\n",
                Lines().Select(line => string.Join(",", line.Select(text => "\"" + text.Replace("\"", "\"\"") + "\"")))) + "\r\n"));

        public void WriteXlsToResponse()
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            var lines = Lines();
            for (int r = 0; r < lines.Count; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < lines[r].Length; c++)
                {
                    if (r > 0 && double.TryParse(lines[r][c], NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                        row.CreateCell(c).SetCellValue(number);
                    else
                        row.CreateCell(c).SetCellValue(lines[r][c]);
                }
            }
            var data = new System.IO.MemoryStream();
            book.Write(data);
            Send("xls", "application/vnd.ms-excel", data.ToArray());
        }

        public void WritePdfToResponse()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = null;
            double y = 0;
            foreach (var line in Lines())
            {
                if (y < 40)
                {
                    page = builder.AddPage(PageSize.A4, false);
                    y = 555;
                }
                for (int c = 0; c < line.Length; c++)
                    page.AddText(line[c], 8, new PdfPoint(c == 0 ? 20 : 80 + 50 * c, y), font);
                y -= 14;
            }
            Send("pdf", "application/pdf", builder.Build());
        }

        void Send(string extension, string contentType, byte[] data)
        {
            var response = Page.Response;
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.{1}\"", FileName, extension));
            response.BinaryWrite(data);
            response.End();
        }
    }
}
