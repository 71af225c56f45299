using SyviNia.Core.Abstractions;
using SyviNia.Updates;

namespace SyviNia.Tests.Updates;

public sealed class UpdateServiceTests : IDisposable
{
    private readonly SignedFeed _feed = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("syvinia-updates-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private UpdateService Service(string manifest)
    {
        _feed.Manifest = manifest;
        return new(new Config(), new Paths(_folder), new ListLog(), new ReleaseSignature(_feed.PublicKey), _feed);
    }

    [Fact]
    public async Task A_signed_newer_manifest_is_offered_and_downloads_verified()
    {
        using var service = Service(_feed.Envelope("stable", "2.0.0"));
        var result = await service.CheckAsync("1.4.0");

        Assert.Equal(UpdateOutcome.UpdateAvailable, result.Outcome);
        var path = await service.DownloadAsync(result.Manifest!);
        Assert.Equal(_feed.Installer, await File.ReadAllBytesAsync(path));
    }

    [Fact]
    public async Task A_changed_payload_a_wrong_channel_and_a_bad_hash_are_refused()
    {
        using (var tampered = Service(_feed.Envelope("stable", "2.0.0", tamper: true)))
        {
            Assert.Equal(UpdateOutcome.CheckFailed, (await tampered.CheckAsync("1.0.0")).Outcome);
        }

        using (var beta = Service(_feed.Envelope("beta", "2.0.0")))
        {
            Assert.Contains("wrong channel", (await beta.CheckAsync("1.0.0")).Message);
        }

        using var badHash = Service(_feed.Envelope("stable", "2.0.0", new string('0', 64)));
        var offer = await badHash.CheckAsync("1.0.0");
        await Assert.ThrowsAsync<InvalidOperationException>(() => badHash.DownloadAsync(offer.Manifest!));
        Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "Updates")));
    }

    [Fact]
    public void Envelopes_versions_and_the_compiled_key()
    {
        Assert.Null(UpdateManifest.Parse("{\"payload\":\"not base64!\",\"signature\":\"x\"}"));
        Assert.Null(UpdateManifest.Parse("nonsense"));
        Assert.True(UpdateService.IsNewer("1.10.0", "1.9.3"));
        Assert.False(UpdateService.IsNewer("1.4.2-beta", "1.4.2"));
        Assert.False(UpdateService.IsNewer("garbage", "1.0.0"));

        // The build's own key cannot be matched by a manifest this test signs.
        var manifest = UpdateManifest.Parse(_feed.Envelope("stable", "9.0.0"))!;
        Assert.False(new ReleaseSignature().Verify(manifest.Payload, manifest.Signature));
    }

    private sealed class Config : IAppConfig
    {
        public string UpdateFeedUrl => "http://feed.test/";
        public string UpdateChannel => "stable";
        public TimeSpan UpdateCheckInterval => TimeSpan.FromDays(1);
    }

    private sealed class Paths(string folder) : IAppPaths
    {
        public string DataDirectory => folder;
        public string DatabaseFilePath => Path.Combine(folder, "db");
        public string ExportsDirectory => folder;
        public void EnsureCreated() { }
    }

    private sealed class ListLog : IAppLog
    {
        public void Write(LogLevel level, string area, string message, Exception? exception = null) { }
    }
}
