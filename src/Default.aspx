<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="ExcelNote.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ExcelNote</title>
  <script>
    var menuIndex, menuMonth, action;
    function SetMenu(names, enabled) {
      names.forEach(function (name) { gridMenu.GetItemByName(name).SetEnabled(enabled); });
    }
    function OnCellContextMenu(e, visibleIndex, fieldName, hasNote, isMonthValue) {
      e.preventDefault();
      e.stopPropagation();
      menuIndex = visibleIndex;
      menuMonth = fieldName;
      SetMenu(['AddNote'], isMonthValue && !hasNote);
      SetMenu(['EditNote', 'DeleteNote'], hasNote);
      SetMenu(['EditRow', 'AddCreditCard', 'EditCreditCard', 'DeleteCreditCard'], true);
      gridMenu.ShowAtPos(e.pageX, e.pageY);
    }
    function OnGridContextMenu(e) {
      e.preventDefault();
      SetMenu(['AddNote', 'EditNote', 'DeleteNote', 'EditRow', 'EditCreditCard', 'DeleteCreditCard'], false);
      SetMenu(['AddCreditCard'], true);
      gridMenu.ShowAtPos(e.pageX, e.pageY);
    }
    function gridMenu_ItemClick(s, e) {
      var cell = menuIndex + '|' + menuMonth;
      action = e.item.name + '|' + cell;
      switch (e.item.name) {
        case 'AddNote': txtNote.SetText(''); popupAddNote.Show(); break;
        case 'EditNote': popupAddNote.PerformWindowCallback(null, cell); break;
        case 'DeleteNote': popupConfirmDelete.Show(); break;
        case 'EditRow': gvImports.StartEditRow(menuIndex); break;
        case 'AddCreditCard': action = 'AddCreditCard'; txtAddCreditCard.SetText(''); popupAddCreditCard.Show(); break;
        case 'EditCreditCard': action = 'EditCreditCard|' + menuIndex; popupAddCreditCard.PerformWindowCallback(null, menuIndex + ''); break;
        case 'DeleteCreditCard': action = 'DeleteCreditCard|' + menuIndex; popupConfirmDelete.Show(); break;
      }
    }
    function ClearMark() {
      txtMarkValue.SetText('');
    }
    function SaveAction() {
      gvImports.PerformCallback(action);
    }
    function ShowPopup(noteHtml, cellId) {
      lblNote.SetText(noteHtml);
      popupViewNote.ShowAtElement(document.getElementById(cellId));
    }
    function ClosePopup() {
      popupViewNote.Hide();
    }
    function gvImports_Cell_KeyDown(s, e) {
      if (e.htmlEvent.keyCode == 13) {
        e.htmlEvent.preventDefault();
        gvImports.UpdateEdit();
      }
      if (e.htmlEvent.keyCode == 27)
        gvImports.CancelEdit();
    }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <p>
      <dx:ASPxLabel ID="lblSelectedYear" runat="server" Text="Year:" />
      <dx:ASPxComboBox ID="cbYears" runat="server" DataSourceID="odsYears" TextField="Value" ValueField="Key" ValueType="System.Int32"
        OnDataBound="cbYears_DataBound" ClientSideEvents-SelectedIndexChanged="function(s, e) { gvImports.PerformCallback('ChangeYear|' + s.GetValue()); }" />
      <dx:ASPxButton ID="btnExportExcel" runat="server" Text="Export to XLS" OnClick="btnExportExcel_Click" />
      <dx:ASPxButton ID="btnExportPdf" runat="server" Text="Export to PDF" OnClick="btnExportPdf_Click" />
      <dx:ASPxButton ID="btnExportCsv" runat="server" Text="Export to CSV" OnClick="btnExportCsv_Click" />
      <a href="About.aspx">About</a>
    </p>
    <div oncontextmenu="OnGridContextMenu(event)" style="min-height:120px">
      <dx:ASPxGridView ID="gvImports" runat="server" KeyFieldName="Id" OnDataBinding="gvImports_DataBinding"
        OnCustomUnboundColumnData="gvImports_CustomUnboundColumnData" OnHtmlDataCellPrepared="gvImports_HtmlDataCellPrepared"
        OnCustomCallback="gvImports_CustomCallback" OnCellEditorInitialize="gvImports_CellEditorInitialize" OnRowUpdating="gvImports_RowUpdating">
        <Columns>
          <dx:GridViewDataTextColumn FieldName="Name" Caption="Name" />
        <dx:GridViewDataTextColumn FieldName="1" Caption="Jan" />
        <dx:GridViewDataTextColumn FieldName="2" Caption="Feb" />
        <dx:GridViewDataTextColumn FieldName="3" Caption="Mar" />
        <dx:GridViewDataTextColumn FieldName="4" Caption="Apr" />
        <dx:GridViewDataTextColumn FieldName="5" Caption="May" />
        <dx:GridViewDataTextColumn FieldName="6" Caption="Jun" />
        <dx:GridViewDataTextColumn FieldName="7" Caption="Jul" />
        <dx:GridViewDataTextColumn FieldName="8" Caption="Aug" />
        <dx:GridViewDataTextColumn FieldName="9" Caption="Sep" />
        <dx:GridViewDataTextColumn FieldName="10" Caption="Oct" />
        <dx:GridViewDataTextColumn FieldName="11" Caption="Nov" />
        <dx:GridViewDataTextColumn FieldName="12" Caption="Dec" />
          <dx:GridViewDataTextColumn FieldName="Total" Caption="Total" UnboundType="Decimal" />
        </Columns>
      </dx:ASPxGridView>
    </div>
    <p>
      <dx:ASPxLabel ID="lblMark" runat="server" Text="Mark amounts up to:" />
      <dx:ASPxTextBox ID="txtMarkValue" runat="server" />
      <dx:ASPxColorEdit ID="ceMark" runat="server" Color="#FFA0A0" />
      <dx:ASPxButton ID="btnMark" runat="server" Text="Mark" />
      <dx:ASPxButton ID="btnClear" runat="server" Text="Clear" ClientSideEvents-Click="ClearMark" />
    </p>
    <dx:ASPxPopupControl ID="popupViewNote" runat="server">
      <dx:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dx:ASPxLabel ID="lblNote" runat="server" />
      </dx:PopupControlContentControl>
    </dx:ASPxPopupControl>
    <dx:ASPxPopupControl ID="popupAddNote" runat="server" HeaderText="Note" OnWindowCallback="popupAddNote_WindowCallback">
      <dx:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
        <dx:ASPxMemo ID="txtNote" runat="server" Rows="5" Columns="40" /><br />
        <dx:ASPxButton ID="btnSaveNote" runat="server" Text="Save" AutoPostBack="False" ClientSideEvents-Click="SaveAction" />
        <dx:ASPxButton ID="btnCancelNote" runat="server" Text="Cancel" AutoPostBack="False" ClientSideEvents-Click="function(s, e) { popupAddNote.Hide(); }" />
      </dx:PopupControlContentControl>
    </dx:ASPxPopupControl>
    <dx:ASPxPopupControl ID="popupAddCreditCard" runat="server" HeaderText="Credit card" OnWindowCallback="popupAddCreditCard_WindowCallback">
      <dx:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dx:ASPxLabel ID="lbltxtAddCreditCardName" runat="server" Text="Name:" />
        <dx:ASPxTextBox ID="txtAddCreditCard" runat="server" /><br />
        <dx:ASPxButton ID="btnAddNewCreditCard" runat="server" Text="Save" AutoPostBack="False" ClientSideEvents-Click="SaveAction" />
        <dx:ASPxButton ID="btnCancelNewCreditCard" runat="server" Text="Cancel" AutoPostBack="False" ClientSideEvents-Click="function(s, e) { popupAddCreditCard.Hide(); }" />
      </dx:PopupControlContentControl>
    </dx:ASPxPopupControl>
    <dx:ASPxPopupControl ID="popupConfirmDelete" runat="server" HeaderText="Delete">
      <dx:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <img id="Img1" runat="server" src="images/question.png" alt="?" />
        <dx:ASPxLabel ID="lblConfirmDeleteNoteQuestion" runat="server" Text="Are you sure you want to delete it?" /><br />
        <dx:ASPxButton ID="btnDeleteNote" runat="server" Text="Delete" AutoPostBack="False" ClientSideEvents-Click="SaveAction" />
        <dx:ASPxButton ID="btnCancelDeleteNote" runat="server" Text="Cancel" AutoPostBack="False" ClientSideEvents-Click="function(s, e) { popupConfirmDelete.Hide(); }" />
      </dx:PopupControlContentControl>
    </dx:ASPxPopupControl>
    <asp:ObjectDataSource ID="odsYears" runat="server" TypeName="ExcelNote.DataService" SelectMethod="GetYears" />
    <dx:ASPxPopupMenu ID="gridMenu" runat="server" ClientSideEvents-ItemClick="gridMenu_ItemClick">
      <Items>
        <dx:MenuItem Name="AddNote" Text="Add note" />
        <dx:MenuItem Name="EditNote" Text="Edit note" />
        <dx:MenuItem Name="DeleteNote" Text="Delete note" />
        <dx:MenuItem Name="EditRow" Text="Edit amounts" />
        <dx:MenuItem Name="AddCreditCard" Text="Add credit card" />
        <dx:MenuItem Name="EditCreditCard" Text="Edit credit card" />
        <dx:MenuItem Name="DeleteCreditCard" Text="Delete credit card" />
      </Items>
    </dx:ASPxPopupMenu>
    <dx:ASPxGridViewExporter ID="gridExport" runat="server" GridViewID="gvImports" />
  </form>
</body>
</html>
