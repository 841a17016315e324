/*
 * The one HttpClient of the app and the calls to the server at AppInfo.ApiBase. The environment
 * variable MOCRA_API_BASE points it at another server (the stand-in in stubs/). Never throws:
 * a network, HTTP or JSON failure comes back as Ok = false with an Error code and a Message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace MocraEngine;

public static class Api
{
    public static readonly HttpClient Http = new();

    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true
    };

    private static string Base
    {
        get
        {
            var b = Environment.GetEnvironmentVariable("MOCRA_API_BASE");
            return string.IsNullOrWhiteSpace(b) ? AppInfo.ApiBase : b.TrimEnd('/') + "/";
        }
    }

    public static Task<ApiResult> GetAsync(string path) => SendAsync(() => Http.GetAsync(Base + path));

    public static Task<ApiResult> PostAsync(string path, Dictionary<string, string> form) =>
        SendAsync(() => Http.PostAsync(Base + path, new FormUrlEncodedContent(form)));

    private static async Task<ApiResult> SendAsync(Func<Task<HttpResponseMessage>> send)
    {
        HttpResponseMessage res;
        string body;
        try
        {
            res = await send().ConfigureAwait(false);
            body = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception)
        {
            return Fail("network", "Tidak bisa terhubung ke server. Periksa koneksi internet lalu coba lagi.");
        }
        using (res)
        {
            ApiResult? r = null;
            try { r = JsonSerializer.Deserialize<ApiResult>(body, Json); } catch (JsonException) { }
            if (r == null)
                return res.IsSuccessStatusCode
                    ? Fail("json", "Jawaban server tidak bisa dibaca.")
                    : Fail("http", $"Server sedang bermasalah (HTTP {(int)res.StatusCode}).");
            if (!res.IsSuccessStatusCode) r.Ok = false;
            return r;
        }
    }

    private static ApiResult Fail(string error, string message) => new() { Ok = false, Error = error, Message = message };
}
