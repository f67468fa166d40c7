// Stand-in for the DevExpress ASP.NET controls (commercial, served by no registry): only the types
// and members that the pages and their markup use, each built on the System.Web control that does
// the work. The callback controls raise Callback through ASP.NET's own client callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }

    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);

    static class ClientObject
    {
        // Declares window[clientId] with PerformCallback(arg), which sends arg through
        // WebForm_DoCallback with the form's current values and hands the answer to done(obj, answer).
        public static void Register(Control c, string done)
        {
            string call = c.Page.ClientScript.GetCallbackEventReference(c, "arg", "function(r, o){ (" + done + ")(o, r); }", "o");
            c.Page.ClientScript.RegisterStartupScript(c.GetType(), c.ClientID,
                "window['" + c.ClientID + "'] = { PerformCallback: function(arg) { var o = this;"
                + " if (window.__theFormPostData !== undefined) { __theFormPostData = ''; __theFormPostCollection = []; WebForm_InitCallback(); } "
                + call + "; } };\n", true);
        }
    }
}

namespace DevExpress.Web.ASPxEditors
{
    using DevExpress.Web.ASPxClasses;

    public class ListEditItem
    {
        public ListEditItem(string text) : this(text, text) { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; set; }
        public object Value { get; set; }
        public static implicit operator ListItem(ListEditItem item)
        {
            return new ListItem(item.Text, Convert.ToString(item.Value));
        }
    }

    public class ASPxLabel : Label { }

    public class ASPxTextBox : TextBox { }

    /// <summary>A date box: Value is the DateTime shown in EditFormatString.</summary>
    public class ASPxDateEdit : TextBox
    {
        public string EditFormatString
        {
            get { return (string)ViewState["EditFormatString"] ?? "d"; }
            set { ViewState["EditFormatString"] = value; }
        }

        public object Value
        {
            get
            {
                DateTime d;
                if (DateTime.TryParseExact(Text, EditFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                    || DateTime.TryParse(Text, out d))
                    return d;
                return null;
            }
            set { Text = value == null ? "" : Convert.ToDateTime(value).ToString(EditFormatString, CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// A drop-down list whose Value or Text may be set before its items are bound; the choice is
    /// applied once they are. ClientEnabled false shows it disabled, and it keeps its value.
    /// The items an explicit DataBind loaded stay for the rest of the request, though its data
    /// source changes afterwards. A callback answers the items as [text, value, selected]; the
    /// client shows them and posts them back in the hidden "$Items" field, so that they are the
    /// items of the next postback.
    /// </summary>
    public class ASPxComboBox : ListControl, IPostBackDataHandler, ICallbackEventHandler
    {
        public event CallbackEventHandlerBase Callback;
        bool dataBound;

        public override void DataBind()
        {
            base.DataBind();
            dataBound = true;
        }

        protected override void OnDataSourceViewChanged(object sender, EventArgs e)
        {
            if (!dataBound) base.OnDataSourceViewChanged(sender, e);
        }

        public bool ClientEnabled
        {
            get { return ViewState["ClientEnabled"] == null; }
            set { ViewState["ClientEnabled"] = value ? null : (object)false; }
        }

        public object Value
        {
            get { return SelectedItem != null ? SelectedItem.Value : ViewState["Value"]; }
            set { Choose(value); }
        }

        public override string Text
        {
            get { return SelectedItem != null ? SelectedItem.Text : Convert.ToString(ViewState["Value"]); }
            set { Choose(value); }
        }

        void Choose(object value)
        {
            ViewState["Value"] = value;
            ClearSelection();
            string s = Convert.ToString(value);
            ListItem item = Items.FindByValue(s) ?? Items.FindByText(s);
            if (item != null) item.Selected = true;
        }

        protected override void OnDataBound(EventArgs e)
        {
            if (SelectedItem == null && ViewState["Value"] != null) Choose(ViewState["Value"]);
            base.OnDataBound(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientObject.Register(this, "function(o, r){ var s = document.getElementById('" + ClientID + "'), items = JSON.parse(r);"
                + " s.options.length = 0; if (!items.some(function(i){ return i[2]; })) s.add(new Option('', '', true, true));"
                + " items.forEach(function(i){ s.add(new Option(i[0], i[1], i[2], i[2])); });"
                + " document.getElementById('" + ClientID + "_Items').value = r; }");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<select id=\"" + ClientID + "\" name=\"" + UniqueID + "\"" + (ClientEnabled ? "" : " disabled=\"disabled\""));
            if (Attributes.Count > 0) Attributes.Render(writer);
            writer.Write(">");
            RenderContents(writer);
            writer.Write("</select><input type=\"hidden\" id=\"" + ClientID + "_Items\" name=\"" + UniqueID + "$Items\" />");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // With no item chosen the box shows empty, as the control does, and posts no choice.
            if (SelectedItem == null) writer.Write("<option value=\"\" selected=\"selected\"></option>");
            foreach (ListItem item in Items)
                writer.Write("<option value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(item.Value) + "\"" + (item.Selected ? " selected=\"selected\"" : "") + ">"
                    + System.Web.HttpUtility.HtmlEncode(item.Text) + "</option>");
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string items = postCollection[postDataKey + "$Items"];
            if (!string.IsNullOrEmpty(items))
            {
                Items.Clear();
                foreach (object[] item in new JavaScriptSerializer().Deserialize<object[][]>(items))
                    Items.Add(new ListItem((string)item[0], (string)item[1]));
            }
            string posted = postCollection[postDataKey];
            if (string.IsNullOrEmpty(posted)) return false;
            Choose(posted);
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null) Callback(this, new CallbackEventArgsBase(eventArgument));
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            var items = new List<object[]>();
            foreach (ListItem item in Items) items.Add(new object[] { item.Text, item.Value, item.Selected });
            return new JavaScriptSerializer().Serialize(items);
        }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public class ASPxGridView : GridView { }
}

namespace DevExpress.Web.ASPxCallbackPanel
{
    using DevExpress.Web.ASPxClasses;

    /// <summary>
    /// A panel whose PerformCallback raises Callback on the server; the answer is JSProperties,
    /// set on the client object, whose EndCallback(s) runs if the page gives one.
    /// </summary>
    public class ASPxCallbackPanel : Panel, ICallbackEventHandler
    {
        readonly Dictionary<string, object> jsProperties = new Dictionary<string, object>();
        public event CallbackEventHandlerBase Callback;
        public Dictionary<string, object> JSProperties { get { return jsProperties; } }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientObject.Register(this, "function(o, r){ var p = JSON.parse(r); for (var k in p) o[k] = p[k]; if (o.EndCallback) o.EndCallback(o); }");
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null) Callback(this, new CallbackEventArgsBase(eventArgument));
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            return new JavaScriptSerializer().Serialize(jsProperties);
        }
    }
}
