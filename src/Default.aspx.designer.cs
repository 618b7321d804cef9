namespace ExcelNote
{
    public partial class Default
    {
        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblSelectedYear;

        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cbYears;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnExportExcel;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnExportPdf;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnExportCsv;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView gvImports;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblMark;

        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtMarkValue;

        protected global::DevExpress.Web.ASPxEditors.ASPxColorEdit ceMark;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnMark;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnClear;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupViewNote;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblNote;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupAddNote;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl2;

        protected global::DevExpress.Web.ASPxEditors.ASPxMemo txtNote;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnSaveNote;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnCancelNote;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupAddCreditCard;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl4;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lbltxtAddCreditCardName;

        protected global::DevExpress.Web.ASPxEditors.ASPxTextBox txtAddCreditCard;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnAddNewCreditCard;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnCancelNewCreditCard;

        protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupConfirmDelete;

        protected global::DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl3;

        protected global::System.Web.UI.HtmlControls.HtmlImage Img1;

        protected global::DevExpress.Web.ASPxEditors.ASPxLabel lblConfirmDeleteNoteQuestion;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnDeleteNote;

        protected global::DevExpress.Web.ASPxEditors.ASPxButton btnCancelDeleteNote;

        protected global::System.Web.UI.WebControls.ObjectDataSource odsYears;

        protected global::DevExpress.Web.ASPxMenu.ASPxPopupMenu gridMenu;

        protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gridExport;
    }
}
