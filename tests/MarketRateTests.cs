/*
 * Tests the market rate change page: the date it offers, the rates Show loads into the grid,
 * recalculation of a row's market value when its rate is edited, and writing the change to
 * Trans_CustomerTrades. Another test checks that the instrument selection sent through the page
 * callback belongs only to the session that made it. The last test checks the message script or
 * alert returned for different sign-in settings and dates.
 */
using Xunit;

public class MarketRateTests
{
    const string Page = "management/mktratechange.aspx";

    [Fact]
    public void ShowChangeARateAndUpdate()
    {
        var page = new Browser().SignIn().Get(Page);
        Assert.Equal("11-12-2026", page.Value("dtFor"));
        // The date picker's minimum and maximum are both the shown date, so only that one day can
        // be chosen.
        Assert.Contains("data-min=\"11-12-2026\" data-max=\"11-12-2026\"", page.Html);

        page.Post(("btn_show", "Show"));
        // Grid row ids start at ctl02, so ctl02 is the first trade and ctl04 the third.
        Assert.Equal("40", page.Value("grdmktrate$ctl02$txtUnitPriceQuantity"));
        Assert.Equal("1512.50", page.Value("grdmktrate$ctl02$txtUnitPric"));
        // Market value is quantity times rate: 40 × 1512.50 = 60500.00.
        Assert.Equal("60500.00", page.Value("grdmktrate$ctl02$txtMarketValue"));
        Assert.Equal("2875.1250", page.Value("grdmktrate$ctl04$txtUnitPric"));
        Assert.Contains("DISPLAY('11-12-2026');", page.Html);

        // Posting the rate box as event target makes the server recompute that row: 40 × 1520 =
        // 60800, shown without decimals.
        page.Post(("__EVENTTARGET", "grdmktrate$ctl02$txtUnitPric"), ("grdmktrate$ctl02$txtUnitPric", "1520"));
        Assert.Equal("60800", page.Value("grdmktrate$ctl02$txtMarketValue"));
        // Focus then moves to the next row's rate box.
        Assert.Contains("tabindexset('grdmktrate_ctl03_txtUnitPric');", page.Html);

        page.Post(("btnupdate", "Update"));
        Assert.Contains("Change Updated,Please Run Trade Processing!!", page.Html);
        // Update writes both the new rate and the new value to trade 1.
        Assert.Equal(1520m, Database.Scalar("select CustomerTrades_MarketRate from Trans_CustomerTrades where CustTransactionID = 1"));
        Assert.Equal(60800m, Database.Scalar("select CustomerTrades_MarketValue from Trans_CustomerTrades where CustTransactionID = 1"));
    }

    [Fact]
    public void SelectedSeriesComeFromTheCallback()
    {
        var page = new Browser().SignIn().Get(Page);
        // The callback returns its argument unchanged, and the selection is kept on the server for
        // this session.
        Assert.Equal("Scrips~3;TCS", page.Callback("__Page", "Scrips~3;TCS"));
        new Browser().SignIn().Get(Page).Callback("__Page", "Scrips~1;INFY");   // another user's choice stays theirs
        // With rdInstrumentSelected only the chosen series is listed, so the grid has a single
        // row.
        page.Post(("Instrument", "rdInstrumentSelected"), ("btn_show", "Show"));
        Assert.Equal("3990.00", page.Value("grdmktrate$ctl02$txtUnitPric"));
        Assert.Null(page.Value("grdmktrate$ctl03$txtUnitPric"));
    }

    [Fact]
    public void StatusesAndNoInstrumentGiveTheirMessages()
    {
        // Each sign-in variant or date sends back a different message number, and a segment with
        // no instrument gets an alert.
        Assert.Contains("Message(1);", new Browser().SignIn(settlement: "2026240N").Get(Page).Post(("btn_show", "Show")).Html);
        Assert.Contains("Message(2);", new Browser().SignIn().Get(Page).Post(("dtFor", "12-12-2026"), ("btn_show", "Show")).Html);
        Assert.Contains("Message(3);", new Browser().SignIn(segment: "2").Get(Page).Post(("btn_show", "Show")).Html);
        Assert.Contains("alert('Instrument not Found!');", new Browser().SignIn(segment: "3").Get(Page).Post(("btn_show", "Show")).Html);
    }
}
