using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MocraEngine.Tests;

[Collection("stub")]
public class ApiTests(StubFixture stub)
{
    [Fact]
    public async Task UnreachableServerAnswersNotOkWithoutThrowing()
    {
        using (stub.Unreachable())
        {
            var r = await Api.GetAsync("version.php");
            Assert.False(r.Ok);
            Assert.Equal("network", r.Error);
            Assert.False(string.IsNullOrEmpty(r.Message));
        }
    }

    [Fact]
    public async Task AnswerThatIsNotJsonIsNotOk()
    {
        var r = await Api.GetAsync("no-such-page.php");
        Assert.False(r.Ok);
        Assert.Equal("http", r.Error);
    }

    [Fact]
    public async Task PopupFieldsArriveFromTheAdminFile()
    {
        File.WriteAllText(Path.Combine(stub.ServerData, "popup.json"), """
            {"popup_enabled":true,"popup_id":"promo7","popup_title":"Promo","popup_text":"Diskon",
             "popup_image":"https://img.example/a.png","popup_links":"WA|0812|https://wa.example",
             "popup_url":"https://shop.example","popup_button":"Beli"}
            """);
        var r = await Api.GetAsync("popup.php");
        Assert.True(r.Ok);
        Assert.True(r.PopupEnabled);
        Assert.Equal(("promo7", "Promo", "Diskon", "https://img.example/a.png", "WA|0812|https://wa.example", "https://shop.example", "Beli"),
            (r.PopupId, r.PopupTitle, r.PopupText, r.PopupImage, r.PopupLinks, r.PopupUrl, r.PopupButton));

        File.Delete(Path.Combine(stub.ServerData, "popup.json"));
        Assert.False((await Api.GetAsync("popup.php")).PopupEnabled);
    }

    [Fact]
    public void ErrorLogGetsADatedLine()
    {
        AppLog.Error("Test", new InvalidOperationException("boom"));
        var last = File.ReadAllLines(Path.Combine(AppPaths.DataDir, "error.log"))[^1];
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[Test\] System.InvalidOperationException: boom", last);
    }
}
