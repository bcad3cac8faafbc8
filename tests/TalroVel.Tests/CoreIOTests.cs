/*
 * Exercises core pieces without a web host. Encrypter encrypts and decrypts with a 256-bit or a
 * 128-bit key and turns down bad input. The product configuration XML is loaded, changed, saved
 * and loaded again. StreamSearcher finds byte patterns, and Utf8JsonStreamReader reads JSON from a
 * stream that hands out only seven bytes a read.
 */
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
        /// <summary>
        /// Each read is capped at chunk bytes, so asking for 10 with a chunk of 7 returns 7 and the
        /// caller must read again.
        /// </summary>
        public override int Read(Span<byte> buffer) => base.Read(buffer[..Math.Min(chunk, buffer.Length)]);
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(chunk, count));
    }

    [Fact]
    public void EncrypterRoundTripsWithEitherKeyAndRejectsBadData()
    {
        var key256 = RandomNumberGenerator.GetBytes(32);
        var key128 = RandomNumberGenerator.GetBytes(16);
        // The text is longer than one 16-byte AES block, so more than one block is encrypted.
        var data = Encoding.UTF8.GetBytes("secret text that spans more than one AES block");

        var both = new Encrypter(key256, key128);
        // With both keys given, encryption uses the 256-bit key.
        Assert.Equal(EncryptionMode.Aes256, both.EncryptionMode);
        var encrypted = both.Encrypt(data);
        Assert.NotEqual(data, encrypted);
        Assert.Equal(data, both.Decrypt(encrypted));

        var legacy = new Encrypter(null, key128);
        Assert.Equal(EncryptionMode.Aes128, legacy.EncryptionMode);
        // Data encrypted with only the 128-bit key decrypts with the two-key Encrypter when Aes128
        // is named.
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
        // If Decrypt threw, wrong stays null, which also differs from data, so both outcomes pass.
        Assert.NotEqual(data, wrong);
        Assert.ThrowsAny<Exception>(() => both.Decrypt(new byte[10]));
        // Without a 256-bit key, asking for Aes256 throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => legacy.Decrypt(encrypted, EncryptionMode.Aes256));
        Assert.Throws<ArgumentException>(() => new Encrypter(new byte[10]));
        // With no key, Encrypt hands back the very same array, unencrypted.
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
              <WebServer Enabled="true" Urls=" http://a; ;http://b ">
                <Endpoint Url="https://a:1" CertFile="a.pem" KeyFile="a.key" Password="p" />
                <Endpoint Url="https://b:2" Subject="CN=b" Store="My" Location="CurrentUser" AllowInvalid="true" />
              </WebServer>
            </PrivobexAppConfig>
            """;
        var config = PrivobexProductConfigurationFile.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)))!;
        Assert.Equal("Server=a", config.ConnectionString);
        Assert.True(AH.Equals(config.EncryptionKey, "k1"));
        // The Urls value is split on semicolons and trimmed; the blank entry between them is
        // dropped, leaving two URLs.
        Assert.Equal(["http://a", "http://b"], config.WebServerUrls);
        // The XML has no Postgres setting, so it reads as false.
        Assert.False(config.PostgresEnabled);

        config.EncryptionKey = AH.CreateSecureString("k2");
        config.SupervisorEnabled = true;
        config.WebServerCertificate = new PrivobexProductCertificateConfiguration { Thumbprint = "AB12" };
        var path = Path.GetTempFileName();
        try
        {
            config.Save(path);
            var reloaded = PrivobexProductConfigurationFile.Load(path)!;
            // OldConnectionString was never changed, yet it survives the save and reload.
            Assert.Equal("Server=old", reloaded.OldConnectionString);
            Assert.Equal("k2", AH.Unprotect(reloaded.EncryptionKey));
            Assert.True(reloaded.SupervisorEnabled);
            Assert.True(reloaded.WebServerEnabled);
            Assert.Equal("AB12", reloaded.WebServerCertificate!.Thumbprint);
            // Only a thumbprint was set, so Store stays null after reloading.
            Assert.Null(reloaded.WebServerCertificate.Store);
            // Both endpoints, with all their settings, come back unchanged.
            Assert.Equivalent(config.WebServerEndpoints, reloaded.WebServerEndpoints, strict: true);
            Assert.Equal(2, reloaded.WebServerEndpoints.Count);
        }
        finally
        {
            File.Delete(path);
        }

        // A root element other than PrivobexAppConfig gives null, and so does a file that does not
        // exist, named here by a fresh GUID.
        Assert.Null(PrivobexProductConfigurationFile.Load(new MemoryStream("<Other/>"u8.ToArray())));
        Assert.Null(PrivobexProductConfigurationFile.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));
    }

    [Fact]
    public void StreamSearcherFindsPatterns()
    {
        var stream = new MemoryStream("xxabyyabababz"u8.ToArray());
        var searcher = new StreamSearcher("ab"u8.ToArray());
        // FindNext returns the position of the first "ab", at 2.
        Assert.Equal(2, searcher.FindNext(stream));
        stream.Position = 0;
        // In each expected result the two numbers add up to the start of a match (2, 6, 8, 10),
        // and the first number is where the previous match ended, or 0 for the first.
        Assert.Equal([new StreamSearchResult(0, 2), new StreamSearchResult(4, 2), new StreamSearchResult(8, 0), new StreamSearchResult(10, 0)],
            searcher.FindAll(stream).ToArray());

        var kmp = new StreamSearcher("abab"u8.ToArray());
        // The partial match "aba" at 0 breaks on the fourth byte, and the search must still find
        // "abab" starting at 3.
        Assert.Equal(3, kmp.FindNext(new MemoryStream("abaababab"u8.ToArray())));
        // Input shorter than the pattern gives -1.
        Assert.Equal(-1, kmp.FindNext(new MemoryStream("aba"u8.ToArray())));
    }

    [Fact]
    public void Utf8JsonStreamReaderReadsInSmallChunks()
    {
        // The long string is read in pieces, escapes and a surrogate pair among them; the array is
        // never whole in the buffer when its first token is read.
        var text = new string('x', 15000) + "\u00e9\\\"\U0001F600";
        // The long string is serialized with escapes, so its bytes in the stream differ from its
        // text.
        var json = JsonSerializer.SerializeToUtf8Bytes(new { name = "n", count = 42, big = text, nested = new { a = 1 }, matrix = new[] { new[] { 1 }, new[] { 2 } }, list = Enumerable.Range(0, 20), after = true });
        var reader = new Utf8JsonStreamReader(new TrickleStream(json, 7));
        try
        {
            reader.ReadAndEnsureType(JsonTokenType.StartObject);
            var values = new Dictionary<string, object?>();
            // The loop reads property names until the object's closing token.
            while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
            {
                var name = reader.GetString()!;
                if (name == "big")
                {
                    var buffer = new ArrayBufferWriter<byte>();
                    // ReadChunkedStringValue reads the value itself and writes its unescaped UTF-8
                    // bytes to the buffer, so continue skips the ReadAndEnsure below.
                    reader.ReadChunkedStringValue(buffer);
                    values[name] = Encoding.UTF8.GetString(buffer.WrittenSpan);
                    continue;
                }
                // ReadAndEnsure moves onto the value token before it is skipped or parsed.
                reader.ReadAndEnsure();
                if (name is "nested" or "matrix")
                    reader.Skip();
                else
                    values[name] = reader.ParseValue().ToString();
            }
            Assert.Equal("n", values["name"]);
            Assert.Equal("42", values["count"]);
            Assert.Equal(text, values["big"]);
            Assert.Equal("True", values["after"]);
            // ParseValue of the array prints as the same compact JSON the serializer writes.
            Assert.Equal(JsonSerializer.Serialize(Enumerable.Range(0, 20)), values["list"]);
            Assert.False(values.ContainsKey("nested") || values.ContainsKey("matrix"));
        }
        finally
        {
            reader.Dispose();
        }
    }
}
