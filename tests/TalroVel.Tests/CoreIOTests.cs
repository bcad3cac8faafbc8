using System.Buffers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Privobex;
using Privobex.Configuration;
using Privobex.IO;
using Privobex.Security;
using Xunit;

namespace TalroVel.Tests;

public class CoreIOTests
{
    /// <summary>Hands out a few bytes a read, as a network stream may.</summary>
    private sealed class TrickleStream(byte[] data, int chunk) : MemoryStream(data)
    {
        public override int Read(Span<byte> buffer) => base.Read(buffer[..Math.Min(chunk, buffer.Length)]);
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(chunk, count));
    }

    [Fact]
    public void EncrypterRoundTripsWithEitherKeyAndRejectsBadData()
    {
        var key256 = RandomNumberGenerator.GetBytes(32);
        var key128 = RandomNumberGenerator.GetBytes(16);
        var data = Encoding.UTF8.GetBytes("secret text that spans more than one AES block");

        var both = new Encrypter(key256, key128);
        Assert.Equal(EncryptionMode.Aes256, both.EncryptionMode);
        var encrypted = both.Encrypt(data);
        Assert.NotEqual(data, encrypted);
        Assert.Equal(data, both.Decrypt(encrypted));

        var legacy = new Encrypter(null, key128);
        Assert.Equal(EncryptionMode.Aes128, legacy.EncryptionMode);
        Assert.Equal(data, both.Decrypt(legacy.Encrypt(data), EncryptionMode.Aes128));

        // Without a MAC a wrong key is caught only by the padding check, so either it throws or
        // the data comes out wrong.
        var other = new Encrypter(RandomNumberGenerator.GetBytes(32));
        byte[]? wrong = null;
        try
        {
            wrong = other.Decrypt(encrypted);
        }
        catch (Exception)
        {
        }
        Assert.NotEqual(data, wrong);
        Assert.ThrowsAny<Exception>(() => both.Decrypt(new byte[10]));
        Assert.Throws<InvalidOperationException>(() => legacy.Decrypt(encrypted, EncryptionMode.Aes256));
        Assert.Throws<ArgumentException>(() => new Encrypter(new byte[10]));
        Assert.Same(data, new Encrypter(null).Encrypt(data));
    }

    [Fact]
    public void ConfigurationFileLoadsChangesAndSaves()
    {
        const string xml = """
            <PrivobexAppConfig>
              <ConnectionString>Server=a</ConnectionString>
              <OldConnectionString>Server=old</OldConnectionString>
              <EncryptionKey>k1</EncryptionKey>
              <WebServer Enabled="true" Urls=" http://a; ;http://b " />
            </PrivobexAppConfig>
            """;
        var config = PrivobexProductConfigurationFile.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)))!;
        Assert.Equal("Server=a", config.ConnectionString);
        Assert.True(AH.Equals(config.EncryptionKey, "k1"));
        Assert.Equal(["http://a", "http://b"], config.WebServerUrls);
        Assert.False(config.PostgresEnabled);

        config.EncryptionKey = AH.CreateSecureString("k2");
        config.SupervisorEnabled = true;
        config.WebServerCertificate = new PrivobexProductCertificateConfiguration { Thumbprint = "AB12" };
        var path = Path.GetTempFileName();
        try
        {
            config.Save(path);
            var reloaded = PrivobexProductConfigurationFile.Load(path)!;
            Assert.Equal("Server=old", reloaded.OldConnectionString);
            Assert.Equal("k2", AH.Unprotect(reloaded.EncryptionKey));
            Assert.True(reloaded.SupervisorEnabled);
            Assert.True(reloaded.WebServerEnabled);
            Assert.Equal("AB12", reloaded.WebServerCertificate!.Thumbprint);
            Assert.Null(reloaded.WebServerCertificate.Store);
        }
        finally
        {
            File.Delete(path);
        }

        Assert.Null(PrivobexProductConfigurationFile.Load(new MemoryStream("<Other/>"u8.ToArray())));
        Assert.Null(PrivobexProductConfigurationFile.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));
    }

    [Fact]
    public void StreamSearcherFindsPatterns()
    {
        var stream = new MemoryStream("xxabyyabababz"u8.ToArray());
        var searcher = new StreamSearcher("ab"u8.ToArray());
        Assert.Equal(2, searcher.FindNext(stream));
        stream.Position = 0;
        Assert.Equal([new StreamSearchResult(0, 2), new StreamSearchResult(4, 2), new StreamSearchResult(8, 0), new StreamSearchResult(10, 0)],
            searcher.FindAll(stream).ToArray());

        var kmp = new StreamSearcher("abab"u8.ToArray());
        Assert.Equal(3, kmp.FindNext(new MemoryStream("abaababab"u8.ToArray())));
        Assert.Equal(-1, kmp.FindNext(new MemoryStream("aba"u8.ToArray())));
    }

    [Fact]
    public void Utf8JsonStreamReaderReadsInSmallChunks()
    {
        var text = new string('x', 5000) + "\u00e9\\\"";
        var json = JsonSerializer.SerializeToUtf8Bytes(new { name = "n", count = 42, big = text, nested = new { a = 1 }, after = true });
        var reader = new Utf8JsonStreamReader(new TrickleStream(json, 7));
        try
        {
            reader.ReadAndEnsureType(JsonTokenType.StartObject);
            var values = new Dictionary<string, object?>();
            while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
            {
                var name = reader.GetString()!;
                reader.ReadAndEnsure();
                if (name == "big")
                {
                    var buffer = new ArrayBufferWriter<byte>();
                    reader.ReadChunkedStringValue(buffer);
                    values[name] = Encoding.UTF8.GetString(buffer.WrittenSpan);
                }
                else if (name == "nested")
                    reader.Skip();
                else
                    values[name] = reader.ParseValue().ToString();
            }
            Assert.Equal("n", values["name"]);
            Assert.Equal("42", values["count"]);
            Assert.Equal(text, values["big"]);
            Assert.Equal("True", values["after"]);
            Assert.False(values.ContainsKey("nested"));
        }
        finally
        {
            reader.Dispose();
        }
    }
}
