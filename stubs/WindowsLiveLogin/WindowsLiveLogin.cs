/*
 * Stand-in for WindowsLiveLogin, the class of the Windows Live ID sign-in SDK. Windows Live ID is
 * a sign-in service and is not rebuilt here: this plain stand-in trusts the sign-in form it is
 * handed. Its form field "stoken" carries the Live ID itself, "persist" asks for a lasting cookie
 * and "consenttoken" carries a consent token. Only the members the site uses are here.
 */
using System;
using System.Collections.Specialized;

public class WindowsLiveLogin
{
    public WindowsLiveLogin(bool loadAppSettings)
    {
    }

    public string LoginCookie
    {
        get { return "webauthtoken"; }
    }

    public DateTime ExpireCookie
    {
        get { return DateTime.Now.AddYears(-10); }
    }

    public DateTime PersistCookie
    {
        get { return DateTime.Now.AddYears(10); }
    }

    /// <summary>The sign-in page; here the site's own.</summary>
    public string LoginPage
    {
        get { return "~/Members.Login"; }
    }

    /// <summary>The sign-out page; here the site's home.</summary>
    public string LogoutPage
    {
        get { return "~/"; }
    }

    public User ProcessLogin(NameValueCollection query)
    {
        User user = ProcessToken(query["stoken"]);
        if (user != null)
        {
            user.UsePersistentCookie = query["persist"] == "1";
        }
        return user;
    }

    public User ProcessToken(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }
        return new User { Id = token, Token = token };
    }

    public ConsentToken ProcessConsent(NameValueCollection query)
    {
        string token = query["consenttoken"];
        return string.IsNullOrEmpty(token) ? null : new ConsentToken { Token = token };
    }

    /// <summary>A 1x1 transparent GIF, the answer the service expects to a clear-cookie call.</summary>
    public void GetClearCookieResponse(out string type, out byte[] content)
    {
        type = "image/gif";
        content = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
    }

    public class User
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public bool UsePersistentCookie { get; set; }
    }

    public class ConsentToken
    {
        public string Token { get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Token);
        }
    }
}
