<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="About.aspx.cs" Inherits="ExcelNote.About" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>About ExcelNote</title>
</head>
<body>
    <h2>About ExcelNote</h2>
    <p>ExcelNote keeps a year's credit card amounts month by month, with notes on the months, card upkeep,
        highlighting of low amounts and export to XLS, PDF and CSV.</p>
    <a href="Default.aspx">Back to the amounts</a>
</body>
</html>
