/*
 * Drives the running page over HTTP as a browser would. Open fetches it, and Read keeps its HTML
 * and scrapes the input fields and the selected year. Send posts those fields back with an event
 * target, an argument and any overrides. Post then rescrapes the reply, except for popup targets,
 * so later calls build on the newest page. Cell, Cells and Row read grid cells out of the last
 * stored HTML by their ids.
 */
using System.Net;
using System.Text.RegularExpressions;

/// <summary>Uses the running site as its page does: the form's fields are posted back with
/// __EVENTTARGET and __EVENTARGUMENT.</summary>
class Site
{
    public const string Url = "http://127.0.0.1:8080/";
    static readonly HttpClient Http = new();
    Dictionary<string, string> fields = new();
    public string Html = "";

    public static async Task<Site> Open()
    {
        var site = new Site();
        site.Read(await Http.GetStringAsync(Url + "Default.aspx"));
        return site;
    }

    void Read(string html)
    {
        Html = html;
        // Button inputs and nameless inputs are dropped, and a missing value becomes "". Two
        // inputs with the same name would make ToDictionary throw.
        fields = Regex.Matches(html, "<input ([^>]*)>").Select(m => m.Groups[1].Value).Where(a => Attribute(a, "type") != "button" && Attribute(a, "name") != null)
            .ToDictionary(a => Attribute(a, "name"), a => Attribute(a, "value") ?? "");
        // Takes the first option whose markup puts selected before a numeric value, or "" when
        // there is none.
        fields["cbYears"] = Regex.Match(html, "selected=\"selected\" value=\"(\\d+)\"").Groups[1].Value;
    }

    static string Attribute(string attributes, string name)
    {
        var match = Regex.Match(attributes, name + "=\"([^\"]*)\"");
        return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
    }

    public async Task<HttpResponseMessage> Send(string target, string argument, params (string, string)[] values)
    {
        // Copies the fields so that the overrides of one post never leak into the stored state.
        // The overrides are applied last and so win.
        var form = new Dictionary<string, string>(fields) { ["__EVENTTARGET"] = target, ["__EVENTARGUMENT"] = argument };
        foreach (var (name, value) in values)
            form[name] = value;
        var response = await Http.PostAsync(Url + "Default.aspx", new FormUrlEncodedContent(form));
        response.EnsureSuccessStatusCode();
        return response;
    }

    /// <summary>Posts back; a popup's window callback leaves the page as it was.</summary>
    public async Task<string> Post(string target, string argument, params (string, string)[] values)
    {
        var html = await (await Send(target, argument, values)).Content.ReadAsStringAsync();
        if (!target.StartsWith("popup"))
            Read(html);
        return html;
    }

    /// <summary>
    /// For example, "AddCreditCard" is sent as the argument "CAddCreditCard" to target gvImports.
    /// </summary>
    public Task<string> Callback(string parameters, params (string, string)[] values) => Post("gvImports", "C" + parameters, values);

    public async Task<int> AddCard(string name)
    {
        await Callback("AddCreditCard", ("txtAddCreditCard", name));
        return Row(name);
    }

    public async Task Edit(int row, params (int Month, string Text)[] months)
    {
        // Enters edit mode on the row first. The update post then sends each month's text under
        // gvImports$e plus the month, so month 3 goes as gvImports$e3.
        await Post("gvImports", "E" + row);
        await Post("gvImports", "U", months.Select(m => ("gvImports$e" + m.Month, m.Text)).ToArray());
    }

    /// <summary>The attributes and the text of a grid cell, decoded once as a browser does.</summary>
    public (string Attributes, string Text) Cell(int row, int column)
    {
        // The attribute group accepts quoted values that contain '>'.
        var match = Regex.Match(Html, $"<td id=\"gvImports_c{row}_{column}\"((?:[^>\"]|\"[^\"]*\")*)>(.*?)</td>");
        return match.Success ? (WebUtility.HtmlDecode(match.Groups[1].Value), WebUtility.HtmlDecode(match.Groups[2].Value)) : ("", "");
    }

    public string[] Cells(int row) => Enumerable.Range(0, 14).Select(c => Cell(row, c).Text).ToArray();

    public int Row(string name)
    {
        // Stops at the first row index with no column-0 cell. The first matching row wins, and -1
        // means no match.
        for (int row = 0; Html.Contains($"gvImports_c{row}_0"); row++)
            if (Cell(row, 0).Text == name)
                return row;
        return -1;
    }
}
