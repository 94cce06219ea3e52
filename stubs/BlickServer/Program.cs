// Stand-in for the BlickServer registry, which cannot be had here. It serves the .nupkg files of one
// folder (--Packages) under the registry's protocol, with one API key (--ApiKey):
//   GET api/blicks/{name}            -> [{"version":"1.0.0","sha512":"<base64>"}], 404 when unknown
//   GET api/blicks/{name}/{version}  -> the .nupkg bytes, 404 when missing
// Every request must carry X-Api-Key; a wrong key is answered 401.
using System.Security.Cryptography;
using TELTATRO.Blicks.Resolver.Sources;
using NuGetVersion = NuGet.Versioning.NuGetVersion;

WebApplication app = WebApplication.CreateBuilder(args).Build();
LocalPathSource packages = new(app.Configuration["Packages"] ?? throw new InvalidOperationException("Give the package folder with --Packages."));
string apiKey = app.Configuration["ApiKey"] ?? throw new InvalidOperationException("Give the API key with --ApiKey.");

app.Use(async (context, next) =>
{
    if (context.Request.Headers["X-Api-Key"] != apiKey)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next(context);
});

app.MapGet("/api/blicks/{name}", async (string name, CancellationToken cancellationToken) =>
{
    var versions = new List<object>();
    foreach ((NuGetVersion version, _) in await packages.GetVersions(name, cancellationToken))
    {
        byte[] package = await packages.Fetch(name, version, cancellationToken);
        versions.Add(new { version = version.ToNormalizedString(), sha512 = Convert.ToBase64String(SHA512.HashData(package)) });
    }
    return versions.Count > 0 ? Results.Ok(versions) : Results.NotFound();
});

app.MapGet("/api/blicks/{name}/{version}", async (string name, string version, CancellationToken cancellationToken) =>
{
    bool held = NuGetVersion.TryParse(version, out NuGetVersion? wanted)
        && (await packages.GetVersions(name, cancellationToken)).Any(entry => entry.Version == wanted);
    return held ? Results.File(await packages.Fetch(name, wanted!, cancellationToken), "application/octet-stream") : Results.NotFound();
});

app.Run();
