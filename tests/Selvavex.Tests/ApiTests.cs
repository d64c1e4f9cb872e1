using System.Text.Json;

namespace Selvavex.Tests;

[Collection("site")]
public class ApiTests(SiteFixture site)
{
    [Fact]
    public void ApiNamesTheEngineAndItsVersion()
    {
        var response = site.NewBrowser().Get("/api.API");
        Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
        var api = JsonDocument.Parse(Browser.Text(response)).RootElement;
        Assert.Equal("Selvavex.MVC.API", api.GetProperty("Name").GetString());
        Assert.Equal("Selvavex.MVC引擎 1.0.0.0", api.GetProperty("Version").GetString());
    }
}
