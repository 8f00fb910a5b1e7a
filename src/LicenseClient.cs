/*
 * Wraps a licensing HTTP service whose routes all hang off one URL prefix: each public call builds
 * a JSON body with SimpleJSON, sends it through a blocking GET or POST helper, and parses the
 * reply. A caller gets a token from NewTrial, then passes the same email, token and self-made
 * authToken to Authorize, Validate and Release, as Program does. The class keeps no state between
 * calls except the prefix. GenerateBase64String produces the random strings Program uses as
 * authToken.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Security.Cryptography;
using SimpleJSON;

public class LicenseClient {
    /// <summary>
    /// Each route is appended as "/name", so a prefix that already ends in a slash yields a double
    /// slash in the URL.
    /// </summary>
    public string UrlPrefix { get; private set; }

    public LicenseClient(string urlPrefix) {
        UrlPrefix = urlPrefix;
    }

    public string HealthCheck() {
        return HTTPGet($"{UrlPrefix}/health");
    }

    public string NewTrial(string email) {
        var request = new JSONObject();
        request.Add("email", new JSONString(email));
        var httpResponse = HTTPPost($"{UrlPrefix}/trial/new", request.ToString());
        var jsonResponse = JSON.Parse(httpResponse);
        // The indexer returns a JSON node that converts implicitly to string, so the token text is
        // returned directly.
        return jsonResponse["token"];
    }

    public string Authorize(string email, string token, string authToken) {
        var request = new JSONObject();
        request.Add("email", new JSONString(email));
        request.Add("token", new JSONString(token));
        request.Add("authToken", new JSONString(authToken));
        var httpResponse = HTTPPost($"{UrlPrefix}/authorize", request.ToString());
        var jsonResponse = JSON.Parse(httpResponse);
        return jsonResponse;
    }

    public Validation Validate(string email, string token, string authToken) {
        var request = new JSONObject();
        request.Add("email", new JSONString(email));
        request.Add("token", new JSONString(token));
        request.Add("authToken", new JSONString(authToken));
        var httpResponse = HTTPPost($"{UrlPrefix}/validate", request.ToString());
        var jsonResponse = JSON.Parse(httpResponse);
        // The reply must carry "config" and "expiresAt"; DateTime.Parse throws FormatException
        // when expiresAt does not read as a date under the current culture.
        var jsonConfig = jsonResponse["config"];
        var jsonExpiresAt = jsonResponse["expiresAt"];
        var expiresAt = DateTime.Parse(jsonExpiresAt);
        return new Validation(jsonConfig, expiresAt);
    }

    public string Release(string email, string token, string authToken) {
        var request = new JSONObject();
        request.Add("email", new JSONString(email));
        request.Add("token", new JSONString(token));
        request.Add("authToken", new JSONString(authToken));
        var httpResponse = HTTPPost($"{UrlPrefix}/release", request.ToString());
        var jsonResponse = JSON.Parse(httpResponse);
        return jsonResponse;
    }

    /// <summary>
    /// Result of Validate: the text of the "config" field and the parsed expiry time.
    /// </summary>
    public class Validation {
        public string Config { get; private set; }
        public DateTime ExpiresAt { get; private set; }

        public Validation(string config, DateTime expiresAt) {
            Config = config;
            ExpiresAt = expiresAt;
        }

        public Validation() { }
    }

    private static string HTTPGet(string uri) {
        // Blocks the calling thread until the request finishes; a failure surfaces wrapped in an
        // AggregateException.
        return GetAsync(uri).Result;
    }

    private static string HTTPPost(string uri, string data) {
        return PostAsync(uri, data).Result;
    }

    private static async Task<string> GetAsync(string uri) {
        var httpClient = new HttpClient();
        var response = httpClient.GetAsync(uri);
        return await response.Result.Content.ReadAsStringAsync();
    }

    private static async Task<string> PostAsync(string uri, string data) {
        var httpClient = new HttpClient();
        var response = await httpClient.PostAsync(uri, new StringContent(data));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Fills n bytes from the cryptographic random generator and Base64-encodes them, so n = 64
    /// gives ceil(64/3) * 4 = 88 characters.
    /// </summary>
    public static string GenerateBase64String(int n) {
        var random = new RNGCryptoServiceProvider();
        var bytes = new byte[n];
        random.GetBytes(bytes);
        return Convert.ToBase64String(bytes);
    }
}
