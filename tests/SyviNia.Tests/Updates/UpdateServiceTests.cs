using System.Net;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using SyviNia.Core.Abstractions;
using SyviNia.Updates;

namespace SyviNia.Tests.Updates;

public sealed class UpdateServiceTests : IDisposable
{
    private readonly Ed25519PrivateKeyParameters _key = new(new SecureRandom());
    private readonly string _folder = Directory.CreateTempSubdirectory("syvinia-updates-").FullName;
    private readonly byte[] _installer = Encoding.UTF8.GetBytes("installer bytes");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private string PublicKey => Convert.ToBase64String(_key.GeneratePublicKey().GetEncoded());

    private string Envelope(string channel, string version, string sha256, bool tamper = false)
    {
        var payload = Encoding.UTF8.GetBytes(
            $$"""{"version":"{{version}}","downloadUrl":"http://feed.test/setup.exe","sha256":"{{sha256}}","sizeBytes":15,"channel":"{{channel}}","notes":"Faster"}""");
        var signer = new Ed25519Signer();
        signer.Init(true, _key);
        signer.BlockUpdate(payload, 0, payload.Length);
        var signature = Convert.ToBase64String(signer.GenerateSignature());
        if (tamper)
        {
            payload = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(payload).Replace("Faster", "Slower"));
        }

        return $$"""{"payload":"{{Convert.ToBase64String(payload)}}","signature":"{{signature}}"}""";
    }

    private UpdateService Service(string manifest) => new(
        new Config(), new Paths(_folder), new ListLog(), new ReleaseSignature(PublicKey),
        new Feed(manifest, _installer));

    private string InstallerHash => Convert.ToHexString(SHA256.HashData(_installer)).ToLowerInvariant();

    [Fact]
    public async Task A_signed_newer_manifest_is_offered_and_downloads_verified()
    {
        using var service = Service(Envelope("stable", "2.0.0", InstallerHash));
        var result = await service.CheckAsync("1.4.0");

        Assert.Equal(UpdateOutcome.UpdateAvailable, result.Outcome);
        var path = await service.DownloadAsync(result.Manifest!);
        Assert.Equal(_installer, await File.ReadAllBytesAsync(path));
    }

    [Fact]
    public async Task A_changed_payload_a_wrong_channel_and_a_bad_hash_are_refused()
    {
        using (var tampered = Service(Envelope("stable", "2.0.0", InstallerHash, tamper: true)))
        {
            Assert.Equal(UpdateOutcome.CheckFailed, (await tampered.CheckAsync("1.0.0")).Outcome);
        }

        using (var beta = Service(Envelope("beta", "2.0.0", InstallerHash)))
        {
            Assert.Contains("wrong channel", (await beta.CheckAsync("1.0.0")).Message);
        }

        using var badHash = Service(Envelope("stable", "2.0.0", new string('0', 64)));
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
        var manifest = UpdateManifest.Parse(Envelope("stable", "9.0.0", InstallerHash))!;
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

    private sealed class Feed(string manifest, byte[] installer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = request.RequestUri!.AbsolutePath.EndsWith("manifest")
                    ? new StringContent(manifest)
                    : new ByteArrayContent(installer),
            });
    }
}
