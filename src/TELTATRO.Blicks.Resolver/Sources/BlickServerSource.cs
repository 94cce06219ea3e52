using System.Net;
using System.Net.Http.Json;
using TELTATRO.Common.Logging;
using NuGetVersion = NuGet.Versioning.NuGetVersion;

namespace TELTATRO.Blicks.Resolver.Sources;

/// <summary>
/// A BlickServer registry: GET api/blicks/{name} lists versions with their SHA-512, GET
/// api/blicks/{name}/{version} gives the .nupkg; every request carries the X-Api-Key header.
/// </summary>
public sealed class BlickServerSource : IBlickSource
{
    private readonly HttpClient client;
    private readonly string apiKey;
    private readonly IErrorLogger? logger;

    /// <summary>
    /// A source that sends relative requests on the client's BaseAddress, or on registryUrl when no
    /// client is given. registryUrl is also the source's name in messages.
    /// </summary>
    public BlickServerSource(string registryUrl, string apiKey, HttpClient? client, IErrorLogger? logger)
    {
        Name = registryUrl;
        this.client = client ?? new HttpClient { BaseAddress = new Uri(registryUrl.TrimEnd('/') + "/") };
        this.apiKey = apiKey;
        this.logger = logger;
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public async Task<IReadOnlyList<(NuGetVersion Version, string? Sha512)>> GetVersions(string blickName, CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await Get($"api/blicks/{Uri.EscapeDataString(blickName)}", cancellationToken);
        List<Entry> entries = await response.Content.ReadFromJsonAsync<List<Entry>>(cancellationToken) ?? [];
        return entries.Select(entry => (NuGetVersion.Parse(entry.Version), (string?)entry.Sha512)).ToList();
    }

    /// <inheritdoc />
    public async Task<byte[]> Fetch(string blickName, NuGetVersion version, CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await Get($"api/blicks/{Uri.EscapeDataString(blickName)}/{version.ToNormalizedString()}", cancellationToken);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken);
    }

    private async Task<HttpResponseMessage> Get(string path, CancellationToken cancellationToken)
    {
        using HttpRequestMessage request = new(HttpMethod.Get, path);
        request.Headers.Add("X-Api-Key", apiKey);
        HttpResponseMessage response = await client.SendAsync(request, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            return response;
        }
        string refused = response.StatusCode == HttpStatusCode.Unauthorized ? ": the API key was refused" : string.Empty;
        string message = $"BlickServer '{Name}' answered {(int)response.StatusCode} to GET {path}{refused}.";
        response.Dispose();
        logger?.LogError(message);
        throw new HttpRequestException(message, null, response.StatusCode);
    }

    private sealed record Entry(string Version, string Sha512);
}
