/*
 * Tests the site from outside, one test per job. Most tests make a fresh card with a random name
 * so that each test finds its own row in a shared database. They set month amounts by editing that
 * row, then drive the page through posts and callbacks. Each test asserts on the rendered cell
 * text, cell attributes, page HTML, exported files or, once, the database itself.
 */
using System.Text.RegularExpressions;
using Npgsql;
using NPOI.HSSF.Extractor;
using NPOI.HSSF.UserModel;
using UglyToad.PdfPig;
using Xunit;

/// <summary>One test a job of shared/JOBS.md, through the running site, with the rules each rests on.</summary>
public class JobTests
{
    /// <summary>
    /// Read once for the whole test class; the page is expected to open on this year and also to
    /// list the next.
    /// </summary>
    static readonly int Year = DateTime.Now.Year;

    /// <summary>
    /// The name gets ten hex digits of a new Guid. Months are edited only when any are given. The
    /// returned row comes from looking the name up again after the edits, not from AddCard's
    /// result.
    /// </summary>
    static async Task<(Site, int, string)> Card(params (int, string)[] months)
    {
        var site = await Site.Open();
        var name = "Card " + Guid.NewGuid().ToString("N")[..10];
        var row = await site.AddCard(name);
        if (months.Length > 0)
            await site.Edit(row, months);
        return (site, site.Row(name), name);
    }

    /// <summary>
    /// A month counts as having a note when its cell's attributes hold a ShowPopup call, the
    /// handler that J5 checks in full.
    /// </summary>
    static bool HasNote(Site site, int row, int month) => site.Cell(row, month).Attributes.Contains("ShowPopup");

    [Fact]
    public async Task J1_ViewYear_ShowsMonthsBlankWhenEmptyAndTotalCountingThemAsZero()
    {
        // The cells are name, twelve months, then total. Empty months stay blank, but the total
        // counts them as zero: 100 + 50.25 = 150.25.
        var (site, row, name) = await Card((1, "100"), (3, "50.25"));
        Assert.Equal([name, "100.00", "", "50.25", "", "", "", "", "", "", "", "", "", "150.25"], site.Cells(row));
    }

    [Fact]
    public async Task J2_YearList_IsAscendingWithCurrentAndNextYear_CurrentChosen()
    {
        var site = await Site.Open();
        // The option values are taken in page order, so comparing them with their sorted copy
        // checks that the list ascends.
        var years = Regex.Matches(site.Html, "<option[^>]*value=\"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(years.Order(), years);
        Assert.Contains(Year, years);
        Assert.Contains(Year + 1, years);
        Assert.Contains($"selected=\"selected\" value=\"{Year}\"", site.Html);
    }

    [Fact]
    public async Task J3_ChangeYear_ShowsThatYearsAmounts()
    {
        var (site, row, _) = await Card((1, "10"));
        await site.Callback($"ChangeYear|{Year + 1}", ("cbYears", $"{Year + 1}"));
        Assert.Equal("", site.Cell(row, 1).Text);
        await site.Callback($"ChangeYear|{Year}", ("cbYears", $"{Year}"));
        Assert.Equal("10.00", site.Cell(row, 1).Text);
    }

    [Fact]
    public async Task J4_EditRow_ZeroRemovesWithNote_EmptyRemoves_NewInserts_ChangedUpdates_OthersStay_EscCancels()
    {
        var (site, row, _) = await Card((1, "10"), (2, "20"), (3, "30"));
        await site.Callback($"AddNote|{row}|1", ("txtNote", "note"));
        // Month 1 set to 0 clears both amount and note, and "$ 2,500.50" keeps only its digits and
        // point. Month 3 is left alone, and month 4 is new. With no gvImports$e editor name left
        // in the page, no row is still in edit mode.
        await site.Edit(row, (1, "0"), (2, "$ 2,500.50"), (4, "5"));
        Assert.DoesNotContain("gvImports$e", site.Html);
        Assert.Equal(["", "2500.50", "30.00", "5.00"], site.Cells(row)[1..5]);
        // Month 1 gets an amount again but no note, which shows the note went with the zero.
        await site.Edit(row, (1, "7"), (2, ""));
        Assert.False(HasNote(site, row, 1));
        await site.Post("gvImports", "E" + row);
        // E opens the row for editing and X cancels it, so the posted 99 for January must not be
        // saved.
        await site.Post("gvImports", "X", ("gvImports$e1", "99"));
        Assert.DoesNotContain("gvImports$e", site.Html);
        Assert.Equal(["7.00", "", "30.00"], site.Cells(row)[1..4]);
    }

    [Fact]
    public async Task J5_AddNote_ShowsEncodedNoteOnlyOnAMonthWithAmount_BlankWritesNothing()
    {
        var (site, row, _) = await Card((1, "10"));
        await site.Callback($"AddNote|{row}|2", ("txtNote", "no amount"));
        await site.Callback($"AddNote|{row}|1", ("txtNote", ""));
        Assert.False(HasNote(site, row, 2) || HasNote(site, row, 1));
        await site.Callback($"AddNote|{row}|1", ("txtNote", "a\\ <b>\r\nc"));
        var cell = site.Cell(row, 1).Attributes;
        Assert.Contains("url(/images/yellow-triangle.png)", cell);
        Assert.Contains($@"ShowPopup('a\\ &lt;b&gt;\r\u003cbr /\u003ec','gvImports_c{row}_1')", cell);
    }

    [Fact]
    public async Task J6_EditNote_LoadsStoredNote_SavesNewText_BlankDeletes()
    {
        var (site, row, _) = await Card((1, "10"));
        await site.Callback($"AddNote|{row}|1", ("txtNote", "first"));
        // Posting to the popup raises its window callback with "row|month", and the answer holds
        // the popup's new content; \s* allows the newline the memo writes before its text.
        Assert.Matches("<textarea name=\"txtNote\"[^>]*>\\s*first</textarea>", await site.Post("popupAddNote", $"{row}|1"));
        await site.Callback($"EditNote|{row}|1", ("txtNote", "second"));
        Assert.Contains("ShowPopup('second'", site.Cell(row, 1).Attributes);
        await site.Callback($"EditNote|{row}|1", ("txtNote", ""));
        Assert.False(HasNote(site, row, 1));
        Assert.Equal("10.00", site.Cell(row, 1).Text);
    }

    [Fact]
    public async Task J7_DeleteNote_KeepsTheAmount()
    {
        var (site, row, _) = await Card((1, "10"));
        await site.Callback($"AddNote|{row}|1", ("txtNote", "gone"));
        await site.Callback($"DeleteNote|{row}|1");
        Assert.False(HasNote(site, row, 1));
        Assert.Equal("10.00", site.Cell(row, 1).Text);
    }

    [Fact]
    public async Task J8_AddCard_AddsARow()
    {
        var (site, row, name) = await Card();
        Assert.Equal([name, "", "", "", "", "", "", "", "", "", "", "", "", "0.00"], site.Cells(row));
    }

    [Fact]
    public async Task J9_RenameCard_LoadsNameAndRenames()
    {
        var (site, row, name) = await Card();
        Assert.Contains($"value=\"{name}\"", await site.Post("popupAddCreditCard", $"{row}"));
        await site.Callback($"EditCreditCard|{row}", ("txtAddCreditCard", name + " new"));
        // Row gives -1 when no row shows that name.
        Assert.Equal(-1, site.Row(name));
        Assert.NotEqual(-1, site.Row(name + " new"));
    }

    [Fact]
    public async Task J10_DeleteCard_LeavesTheGridAndKeepsItsAmounts()
    {
        var (site, row, name) = await Card((1, "10"));
        await site.Callback($"DeleteCreditCard|{row}");
        Assert.Equal(-1, site.Row(name));
        // The grid no longer shows the card, so the database is asked directly whether its one
        // January amount remains.
        await using var db = NpgsqlDataSource.Create("Host=127.0.0.1;Port=54330;Username=postgres");
        var count = db.CreateCommand("SELECT count(*) FROM tbl_imports JOIN tbl_creditcards c ON c.id = creditcardid WHERE name = $1");
        count.Parameters.Add(new() { Value = name });
        Assert.Equal(1L, await count.ExecuteScalarAsync());
    }

    [Fact]
    public async Task J11_Mark_ColoursAmountsAtOrBelowThreshold_ZeroTextOrClearMarkNothing()
    {
        var (site, row, _) = await Card((1, "10"), (2, "60"), (3, "50"));
        // Lists which of months 1 to 3 have a background colour. "13" means 10 and 50 are at or
        // below the threshold of 50, and 60 is not.
        string Marked() => string.Concat(Enumerable.Range(1, 3).Select(m => site.Cell(row, m).Attributes.Contains("background-color") ? m.ToString() : ""));
        await site.Post("btnMark", "", ("txtMarkValue", "50"), ("ceMark", "#00ff00"));
        Assert.Equal("13", Marked());
        // Each of these thresholds must clear every mark, including the ones the previous post
        // set.
        foreach (var threshold in new[] { "0", "abc", "" })
        {
            await site.Post("btnMark", "", ("txtMarkValue", threshold));
            Assert.Equal("", Marked());
        }
    }

    [Fact]
    public async Task J12_Export_XlsPdfCsv_HoldCaptionsRowsAndTotal()
    {
        var (site, _, name) = await Card((2, "12.5"));
        foreach (var (button, extension) in new[] { ("btnExportExcel", "xls"), ("btnExportPdf", "pdf"), ("btnExportCsv", "csv") })
        {
            var response = await site.Send(button, "");
            Assert.Equal($"Credit card imports for year:  {Year}.{extension}", response.Content.Headers.ContentDisposition!.FileName!.Trim('"'));
            var data = await response.Content.ReadAsByteArrayAsync();
            // Each format is reduced to plain text so that one pattern fits all three: XLS through
            // the extractor, PDF as its words joined by spaces, and CSV with quotes dropped and
            // commas made spaces.
            var text = extension switch
            {
                "xls" => new ExcelExtractor(new HSSFWorkbook(new MemoryStream(data))).Text,
                "pdf" => string.Join(" ", PdfDocument.Open(data).GetPages().SelectMany(page => page.GetWords())),
                _ => System.Text.Encoding.UTF8.GetString(data).Replace("\"", "").Replace(",", " "),
            };
            Assert.Matches("Name\\s+Jan\\s+Feb\\s+Mar\\s+Apr\\s+May\\s+Jun\\s+Jul\\s+Aug\\s+Sep\\s+Oct\\s+Nov\\s+Dec\\s+Total", text);
            // The first amount is February and the second is the total. The trailing 0 is
            // optional, since the XLS file stores 12.5 as a number while PDF and CSV carry the
            // text "12.50".
            Assert.Matches(name + "\\s+12\\.50?\\s+12\\.50?", text);
        }
    }

    [Fact]
    public async Task J13_About_IsLinkedBothWays()
    {
        var site = await Site.Open();
        Assert.Contains("href=\"About.aspx\"", site.Html);
        Assert.Contains("href=\"Default.aspx\"", await new HttpClient().GetStringAsync(Site.Url + "About.aspx"));
    }
}
