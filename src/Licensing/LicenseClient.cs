/*
 * Activates the licence: asks for a key, POSTs it with this machine's id to the licence server and
 * returns the server's JSON answer as a LicenseLease. A blank key (the prompt was cancelled) returns
 * null without a request; a transport error or a non-success status throws.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace sixScreenRec.App.Licensing;

/// <summary>
/// The server's answer; the lowercase names match its JSON and App.xaml.cs.
/// </summary>
public sealed class LicenseLease
{
    public bool ok { get; set; }
    public string? message { get; set; }
}

public static class LicenseClient
{
    /// <summary>
    /// The product's own domain, as MainWindow's links; VERTIREC_LICENSE_URL overrides it.
    /// </summary>
    private const string DefaultActivationUrl = "https://vertirec.example/api/license/activate";

    public static async Task<LicenseLease?> EnsureLicense(
        Func<Task<string>> getLicenseKeyAsync,
        Func<string> getHwid)
    {
        var key = await getLicenseKeyAsync();
        if (string.IsNullOrWhiteSpace(key))
            return null;

        var url = Environment.GetEnvironmentVariable("VERTIREC_LICENSE_URL") ?? DefaultActivationUrl;
        // StringContent sends a Content-Length; JsonContent would be chunked, which simple
        // servers such as Python's http.server can't read.
        var body = JsonSerializer.Serialize(new { key, hwid = getHwid() });
        using var http = new HttpClient();
        using var response = await http.PostAsync(
            url, new StringContent(body, Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<LicenseLease>();
    }
}
