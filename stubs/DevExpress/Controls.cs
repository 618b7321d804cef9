// Stand-in for the DevExpress ASP.NET controls, which no registry serves here. It holds only the types
// and members that src/ and its views use, drawn as plain HTML; dx.js is its client script. Grid
// callbacks are postbacks; a popup's window callback posts the form and takes the popup's new content
// from the answer.
using System;
using System.Drawing;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Data
{
    /// <summary>
    /// Imitates the DevExpress editors, popup and menu with plain ASP.NET controls. Client event
    /// handlers are held as script strings, and Client.Handler wraps them into inline attributes
    /// that call them with (this, e). Each popup registers the embedded dx.js and the postback
    /// script in its PreRender, through Client.Register.
    /// </summary>
    public enum UnboundColumnType { Bound, Decimal }
}

namespace DevExpress.Web.ASPxClasses
{
    public class ClientSideEvents
    {
        public string Click { get; set; }
        public string KeyDown { get; set; }
        public string SelectedIndexChanged { get; set; }
        public string ItemClick { get; set; }
    }

    static class Client
    {
        static readonly string Script = new StreamReader(typeof(Client).Assembly.GetManifestResourceStream("dx.js")).ReadToEnd();

        /// <summary>Loads dx.js and __doPostBack once.</summary>
        public static void Register(Control control)
        {
            control.Page.ClientScript.RegisterClientScriptBlock(typeof(Client), "dx", Script, true);
            control.Page.ClientScript.GetPostBackEventReference(control, "");
        }

        /// <summary>Calls a client event handler, given by name or as a function, with (sender, e).</summary>
        public static string Handler(string handler, string args = "{htmlEvent: event}") =>
            string.IsNullOrEmpty(handler) ? "" : string.Format("({0})(this, {1});", handler, args);
    }

    /// <summary>A box that stays hidden until the client script shows it.</summary>
    public abstract class PopupBox : WebControl
    {
        protected PopupBox() : base(HtmlTextWriterTag.Div) { }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Client.Register(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute("style", "display:none;position:absolute;left:30%;top:120px;z-index:9;background:#fff;border:1px solid #888;padding:8px");
        }
    }
}

namespace DevExpress.Web.ASPxEditors
{
    [Flags]
    public enum MaskIncludeLiteralsMode { None = 0, DecimalSymbol = 1 }

    public enum ErrorDisplayMode { Text }

    public enum Display { Dynamic }

    public class MaskSettings
    {
        public string Mask { get; set; }
        public MaskIncludeLiteralsMode IncludeLiterals { get; set; }
    }

    public class ValidationSettings
    {
        public ErrorDisplayMode ErrorDisplayMode { get; set; }
        public Display Display { get; set; }
    }

    public class ASPxLabel : Label { }

    public class ASPxTextBox : TextBox
    {
        protected bool focus;
        public HorizontalAlign HorizontalAlign { get; set; }
        /// <summary>
        /// The mask and validation settings are kept but never written into the page, so the box
        /// takes any text. DevExpress instead applies the mask and shows validation errors in the
        /// browser.
        /// </summary>
        public MaskSettings MaskSettings { get; } = new MaskSettings();
        public ValidationSettings ValidationSettings { get; } = new ValidationSettings();
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

        public override void Focus() => focus = true;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (focus)
                writer.AddAttribute("autofocus", "autofocus");
            if (HorizontalAlign != HorizontalAlign.NotSet)
                writer.AddStyleAttribute("text-align", HorizontalAlign.ToString().ToLowerInvariant());
            if (ClientSideEvents.KeyDown != null)
                writer.AddAttribute("onkeydown", Client.Handler(ClientSideEvents.KeyDown));
        }
    }

    public class ASPxMemo : ASPxTextBox
    {
        public ASPxMemo() => TextMode = TextBoxMode.MultiLine;

        /// <summary>Written whole, since an indenting writer would add white space to the value.</summary>
        protected override void Render(HtmlTextWriter writer) =>
            writer.Write("<textarea name=\"{0}\" id=\"{1}\" rows=\"{2}\" cols=\"{3}\"{4}>\n{5}</textarea>",
                UniqueID, ClientID, Rows, Columns, focus ? " autofocus" : "", System.Web.HttpUtility.HtmlEncode(Text));
    }

    public class ASPxColorEdit : TextBox
    {
        public Color Color
        {
            get => string.IsNullOrEmpty(Text) ? Color.Empty : ColorTranslator.FromHtml(Text);
            set => Text = string.Format("#{0:x2}{1:x2}{2:x2}", value.R, value.G, value.B);
        }

        protected override void Render(HtmlTextWriter writer) =>
            writer.Write("<input type=\"color\" name=\"{0}\" id=\"{1}\" value=\"{2}\" />", UniqueID, ClientID, Text);
    }

    public class ASPxButton : Button
    {
        public ASPxButton() => UseSubmitBehavior = false;
        public bool AutoPostBack { get; set; } = true;
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            OnClientClick = Client.Handler(ClientSideEvents.Click) + (AutoPostBack ? "" : "return false;");
        }
    }

    [ParseChildren(true)]
    public class ASPxComboBox : DropDownList
    {
        public string TextField { get => DataTextField; set => DataTextField = value; }
        public string ValueField { get => DataValueField; set => DataValueField = value; }
        /// <summary>The type name of the item values, such as System.Int32.</summary>
        public string ValueType { get; set; }
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();
        public new ListEditItemCollection Items => new ListEditItemCollection(base.Items);

        public new ListEditItem SelectedItem =>
            base.SelectedItem == null ? null : new ListEditItem(Convert.ChangeType(base.SelectedItem.Value, Type.GetType(ValueType)));

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Attributes["onchange"] = Client.Handler(ClientSideEvents.SelectedIndexChanged);
        }
    }

    public class ListEditItem
    {
        public ListEditItem(object value) => Value = value;
        public object Value { get; }
    }

    public class ListEditItemCollection
    {
        readonly ListItemCollection items;
        public ListEditItemCollection(ListItemCollection items) => this.items = items;
        public int IndexOfValue(object value) => items.IndexOf(items.FindByValue(Convert.ToString(value)));
    }
}

namespace DevExpress.Web.ASPxPopupControl
{
    public class PopupWindowCallbackArgs : EventArgs
    {
        public PopupWindowCallbackArgs(string parameter) => Parameter = parameter;
        public string Parameter { get; }
    }

    public class PopupControlContentControl : Control { }

    [ParseChildren(false)]
    public class ASPxPopupControl : PopupBox, IPostBackEventHandler
    {
        public string HeaderText { get; set; }
        public event EventHandler<PopupWindowCallbackArgs> WindowCallback;

        public void RaisePostBackEvent(string eventArgument) => WindowCallback?.Invoke(this, new PopupWindowCallbackArgs(eventArgument));

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (HeaderText != null)
                writer.Write("<b>{0}</b><br />", System.Web.HttpUtility.HtmlEncode(HeaderText));
            base.RenderContents(writer);
        }
    }
}

namespace DevExpress.Web.ASPxMenu
{
    public class MenuItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    [ParseChildren(true)]
    public class ASPxPopupMenu : PopupBox
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public System.Collections.Generic.List<MenuItem> Items { get; } = new System.Collections.Generic.List<MenuItem>();
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (var item in Items)
                writer.Write("<button type=\"button\" style=\"display:block;width:100%\" data-name=\"{0}\" onclick=\"{1}\">{2}</button>",
                    item.Name, Client.Handler(ClientSideEvents.ItemClick, "{item: {name: '" + item.Name + "'}}"), item.Text);
        }
    }
}
