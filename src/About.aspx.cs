/*
 * Code-behind for a page whose load handler does nothing at all.
 */
using System;

namespace ExcelNote
{
    public partial class About : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
