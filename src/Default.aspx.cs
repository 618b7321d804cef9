/*
 * Drives a page with a grid of card amounts per month for the year chosen in cbYears. The grid
 * always loads its data in its DataBinding handler, which reads the selected year, so every
 * callback that changes data ends by calling DataBind to reload from DataService. Client actions
 * arrive as pipe-separated strings ("Action|visibleIndex|month") and are dispatched to
 * DataService; inline row edits are compared month by month against old values to decide between
 * insert, update and delete. Cell rendering attaches the note popup, context menu scripts and
 * threshold coloring, and three buttons export the grid.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxPopupControl;
using System.Collections;

namespace ExcelNote
{
    public partial class Default : System.Web.UI.Page
    {
        #region Event handlers

        /// <summary>
        /// Later postbacks and callbacks rebind from their own handlers, so only the first request
        /// binds here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Bind grid for the first time
                gvImports.DataBind();
            }
        }

        /// <summary>
        /// Total is the sum of the month columns "1" to "12", with DBNull counted as 0. Example:
        /// 100 in "1", 50.5 in "3" and DBNull elsewhere gives 150.5.
        /// </summary>
        protected void gvImports_CustomUnboundColumnData(object sender, ASPxGridViewColumnDataEventArgs e)
        {
            if (e.Column.FieldName == "Total")
            {
                e.Value = Convert.ToDecimal(e.GetListSourceFieldValue("1") == DBNull.Value ? 0 : e.GetListSourceFieldValue("1")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("2") == DBNull.Value ? 0 : e.GetListSourceFieldValue("2")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("3") == DBNull.Value ? 0 : e.GetListSourceFieldValue("3")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("4") == DBNull.Value ? 0 : e.GetListSourceFieldValue("4")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("5") == DBNull.Value ? 0 : e.GetListSourceFieldValue("5")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("6") == DBNull.Value ? 0 : e.GetListSourceFieldValue("6")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("7") == DBNull.Value ? 0 : e.GetListSourceFieldValue("7")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("8") == DBNull.Value ? 0 : e.GetListSourceFieldValue("8")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("9") == DBNull.Value ? 0 : e.GetListSourceFieldValue("9")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("10") == DBNull.Value ? 0 : e.GetListSourceFieldValue("10")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("11") == DBNull.Value ? 0 : e.GetListSourceFieldValue("11")) +
                          Convert.ToDecimal(e.GetListSourceFieldValue("12") == DBNull.Value ? 0 : e.GetListSourceFieldValue("12"));
            }
        }

        /// <summary>
        /// Falls back to the current year when the combo box has no selected item.
        /// </summary>
        protected void gvImports_DataBinding(object sender, EventArgs e)
        {
            var year = DateTime.Now.Year;
            if (cbYears.SelectedItem != null)
                year = Convert.ToInt32(cbYears.SelectedItem.Value);
            gvImports.DataSource = DataService.GetAllByDetail(year);
        }

        protected void gvImports_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            //recovery no-editing cell to delete comment or credit card
            if (e.DataColumn.FieldName == "Name" || e.DataColumn.FieldName == "Total" || e.CellValue == DBNull.Value)
            {
                // Name, Total and empty month cells get the context menu with both flags false.
                e.Cell.Attributes.Add("oncontextmenu", string.Format("OnCellContextMenu(event, {0}, '{1}', false, false)", e.VisibleIndex, e.DataColumn.FieldName));
            }
            else
            {
                // The note for month column "3" is read from the field "N3" of the same row.
                var note = e.GetValue(string.Format("N{0}", e.DataColumn.FieldName));
                if (note != DBNull.Value && note != null)
                {
                    // A yellow triangle marks cells that carry a note.
                    e.Cell.Style.Add("background-image", ResolveUrl("~/images/yellow-triangle.png"));
                    e.Cell.Style.Add("background-repeat", "no-repeat");
                    // The note is HTML-encoded, and newlines become <br /> so the popup keeps line
                    // breaks; then it is escaped for the script string.
                    string noteText = HttpUtility.JavaScriptStringEncode(Server.HtmlEncode(note.ToString()).Replace("\n", "<br />"));
                    e.Cell.Attributes.Add("onmouseover", string.Format("ShowPopup('{0}','{1}')", noteText, e.Cell.ClientID));
                    e.Cell.Attributes.Add("onmouseout", "ClosePopup()");
                    // Month cells with a value pass true, true when a note exists and false, true
                    // otherwise.
                    e.Cell.Attributes.Add("oncontextmenu", string.Format("OnCellContextMenu(event, {0}, '{1}', true, true)", e.VisibleIndex, e.DataColumn.FieldName));
                }
                else
                {
                    e.Cell.Attributes.Add("oncontextmenu", string.Format("OnCellContextMenu(event, {0}, '{1}', false, true)", e.VisibleIndex, e.DataColumn.FieldName));
                }

                // Cells at or below the mark amount get the chosen color. Example: mark 200 colors
                // a cell of 150 but not one of 250; empty or unparsable text leaves 0, which turns
                // marking off.
                decimal value = 0;         
                decimal.TryParse(txtMarkValue.Text, out value);
                if(value != 0 && (decimal)e.CellValue <= value)
                {
                    e.Cell.BackColor = ceMark.Color;
                }
            }
        }

        protected void gvImports_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Parameters))
                return;

            // The combo values are int keys from GetYears, so this unboxing cast matches them.
            var year = (int)cbYears.SelectedItem.Value;
            var parameters = e.Parameters.Split('|');
            var action = parameters[0];
            var visibleIndex = 0;
            var creditCardId = 0;
            if (parameters.Length > 1)
            {
                visibleIndex = int.Parse(parameters[1]);
                // For ChangeYear the second part is a year, not a row index, so no row lookup is
                // done.
                if(action != "ChangeYear")
                    creditCardId = (int)gvImports.GetRowValues(visibleIndex, "Id");
            }
            // Month stays 0 when the string has no third part, as for card actions.
            var month = (byte)0;
            if (parameters.Length > 2)
                month = byte.Parse(parameters[2]);

            switch (action)
            {
                case "AddNote":
                    DataService.AddNewNote(creditCardId, year, month, txtNote.Text);
                    break;
                case "DeleteNote":
                    DataService.DeleteNote(creditCardId,year,month);
                    break;
                case "EditNote":
                    DataService.UpdateNote(creditCardId, year, month, txtNote.Text);
                    break;
                case "ChangeYear":
                    gvImports.DataSource = DataService.GetAllByDetail(Convert.ToInt32(parameters[1]));
                    break;
                case "AddCreditCard":
                    DataService.AddNewCreditCard(txtAddCreditCard.Text);
                    break;
                case "EditCreditCard":
                    DataService.UpdateCreditCard(creditCardId, txtAddCreditCard.Text);
                    break;
                case "DeleteCreditCard":
                    DataService.DeleteCreditCard(creditCardId);
                    break;
            }
            // Rebinding raises the DataBinding handler, which reloads the rows for the selected
            // year so the grid shows the change.
            gvImports.DataBind();             
        }

        /// <summary>
        /// Only the month columns become editable, each as a right-aligned textbox whose mask
        /// allows 0 to 99999 with two decimal digits; Name and Total are left as they are.
        /// </summary>
        protected void gvImports_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            if(e.Column.FieldName != "Name" && e.Column.FieldName != "Total")
            {
                e.Editor.ReadOnly = false;

                ASPxTextBox textbox = e.Editor as ASPxTextBox;
                textbox.HorizontalAlign = HorizontalAlign.Right;
                textbox.MaskSettings.Mask = "$ <0..99999g>.<00..99>";
                textbox.MaskSettings.IncludeLiterals = MaskIncludeLiteralsMode.DecimalSymbol | MaskIncludeLiteralsMode.None;
                textbox.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.Text;
                textbox.ValidationSettings.Display = Display.Dynamic;

                textbox.ClientSideEvents.KeyDown = "gvImports_Cell_KeyDown";
                // Putting focus on the first month column places the cursor in January when a row
                // enters edit mode.
                if (e.Column.FieldName == "1")
                    textbox.Focus();
            }
        }

        /// <summary>
        /// Writes an edited row month by month. Example: old 100 and new 0 calls RemoveImport; old
        /// empty and new 50 calls AddImport; old 20 and new 30 calls UpdateImport; equal values are
        /// skipped.
        /// </summary>
        protected void gvImports_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            var newValues = new Hashtable();
            var oldValues = new Hashtable();
            foreach (var item in e.NewValues)
            {
                DictionaryEntry entry = (DictionaryEntry)item;
                // A zero or an empty editor counts as "no amount", so the month row is deleted
                // rather than storing 0.
                newValues.Add(Convert.ToByte(entry.Key), entry.Value == null || (decimal)entry.Value == 0 ? null : (decimal?)entry.Value);
            }
            foreach (var item in e.OldValues)
            {
                DictionaryEntry entry = (DictionaryEntry)item;
                // DBNull becomes null so the old values compare with the nullable new values.
                oldValues.Add(Convert.ToByte(entry.Key), entry.Value == DBNull.Value ? null : (decimal?)entry.Value);
            }
            var creditCardId = (int)e.Keys[0];
            var year = (int)cbYears.SelectedItem.Value;
            // Keys were converted to byte, so the byte loop variable finds them in the Hashtables;
            // the loop assumes the keys are the month numbers 1 to Count.
            for(byte i = 1; i <= newValues.Count; i++)
            {
                var newValue = (decimal?)newValues[i];
                var oldValue = (decimal?)oldValues[i];
                // Two nulls compare equal, so a month empty before and after causes no call.
                if(newValue != oldValue)
                {
                    if (newValues[i] == null)
                    {
                        DataService.RemoveImport(creditCardId, year, i);
                        continue;
                    }
                    if (oldValues[i] == null)
                    {
                        DataService.AddImport(creditCardId, year, i, (decimal)newValues[i]);
                        continue;
                    }
                    DataService.UpdateImport(creditCardId, year, i, (decimal)newValues[i]);
                }
            }
            // Cancel stops the grid from running its own update once the database writes are done.
            // CancelEdit then leaves edit mode.
            e.Cancel = true;
            gvImports.CancelEdit();
        }


        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            // The three export handlers differ only in format; each names the file after the
            // selected year.
            gridExport.FileName = String.Format("{0} {1}", "Credit card imports for year: ", cbYears.SelectedItem.Value);
            gridExport.WriteXlsToResponse();
        }

        protected void btnExportPdf_Click(object sender, EventArgs e)
        {
            gridExport.FileName = String.Format("{0} {1}", "Credit card imports for year: ", cbYears.SelectedItem.Value);
            gridExport.WritePdfToResponse();
        }

        protected void btnExportCsv_Click(object sender, EventArgs e)
        {
            gridExport.FileName = String.Format("{0} {1}", "Credit card imports for year: ", cbYears.SelectedItem.Value);
            gridExport.WriteCsvToResponse();
        }
        #endregion

        /// <summary>
        /// Selects the current year once the combo is bound; GetYears always includes it, so a
        /// match exists.
        /// </summary>
        protected void cbYears_DataBound(object sender, EventArgs e)
        {
            cbYears.SelectedIndex = cbYears.Items.IndexOfValue(DateTime.Now.Year);
        }

        /// <summary>
        /// Parameter is "visibleIndex|month"; the existing note is loaded into the memo so the
        /// popup can edit it, and a null note leaves the memo empty.
        /// </summary>
        protected void popupAddNote_WindowCallback(object source, PopupWindowCallbackArgs e)
        {
            string[] indexes = e.Parameter.Split('|');

            int visibleIndex = int.Parse(indexes[0]);
            int creditCardId = (int)gvImports.GetRowValues(visibleIndex, "Id");
            var year = (int)cbYears.SelectedItem.Value;
            var month = byte.Parse(indexes[1]);
            txtNote.Text = DataService.GetNote(creditCardId, year, month);
            txtNote.Focus();
        }

        /// <summary>
        /// Only the first part, the visible row index, is used to find the card whose name is
        /// loaded for editing.
        /// </summary>
        protected void popupAddCreditCard_WindowCallback(object source, PopupWindowCallbackArgs e)
        {
            string[] indexes = e.Parameter.Split('|');
            int visibleIndex = int.Parse(indexes[0]);
            int creditCardId = (int)gvImports.GetRowValues(visibleIndex, "Id");
            txtAddCreditCard.Text = DataService.GetCreditCard(creditCardId);
            txtAddCreditCard.Focus();
        }
    }
}
