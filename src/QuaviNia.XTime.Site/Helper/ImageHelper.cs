/*
 * Downloads a URL's bytes through one shared HttpClient and returns them as Base64; a non-success
 * status throws HttpRequestException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuaviNia.XTime.Helper;

public static class ImageHelper
{
    private static readonly HttpClient HttpClient = new();

    public static async Task<string> ConvertImageToBase64(string url)
    {
        var bytes = await HttpClient.GetByteArrayAsync(url).ConfigureAwait(false);
        return Convert.ToBase64String(bytes);
    }
}
