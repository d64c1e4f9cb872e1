/*
 * A test browser: each instance wraps its own HttpClient and cookie container, so sign-ins and
 * anti-forgery cookies persist from one call to the next but are never shared between browsers.
 * Every call blocks on its task. Redirects come back as they are, so tests can read their
 * Location. Token scrapes the anti-forgery value from a page's form for later form posts.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Selvavex.Tests;

/// <summary>
/// A browser of its own (its own cookies) that does not follow redirects, so tests see them.
/// </summary>
public sealed class Browser
{
    private readonly HttpClient client;
    public CookieContainer Cookies { get; } = new CookieContainer();

    public Browser(string baseUrl)
    {
        // Turning off automatic redirects keeps 302 answers visible to tests; cookies from every
        // answer go into Cookies.
        client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
        {
            BaseAddress = new Uri(baseUrl),
            Timeout = TimeSpan.FromSeconds(60),
        };
    }

    /// <summary>
    /// Blocks on the task, so a test waits for each answer in turn.
    /// </summary>
    public HttpResponseMessage Get(string url) => client.GetAsync(url).Result;

    public string GetText(string url)
    {
        var response = Get(url);
        return response.Content.ReadAsStringAsync().Result;
    }

    public HttpResponseMessage Post(string url, params (string, string)[] fields) =>
        client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result;

    public HttpResponseMessage PostBody(string url, string body, string contentType) =>
        client.PostAsync(url, new StringContent(body, System.Text.Encoding.UTF8, contentType)).Result;

    /// <summary>
    /// The anti-forgery token of the form on the page at url.
    /// </summary>
    public string Token(string url)
    {
        // The pattern needs the name attribute to come before value in the same tag.
        var match = Regex.Match(GetText(url), "name=\"__RequestVerificationToken\"[^>]*value=\"([^\"]+)\"");
        Assert.True(match.Success, "no anti-forgery token on " + url);
        return match.Groups[1].Value;
    }

    public static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Null when the answer has no Location header.
    /// </summary>
    public static string Location(HttpResponseMessage response) => response.Headers.Location?.ToString();
}
