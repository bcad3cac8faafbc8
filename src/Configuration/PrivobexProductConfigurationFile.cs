/*
 * Reads and writes an XML configuration file whose root must be named PrivobexAppConfig.
 * Load(string) checks that the file exists and hands an open stream to Load(Stream). Load(Stream)
 * parses the document and passes the root to a private constructor, which fills properties from
 * child elements and from the attributes of the WebServer element. Certificate and endpoint
 * settings are parsed by the internal XElement constructors of the two helper classes.
 * Save(string) creates the file and hands it to Save(Stream), which rebuilds the same layout and
 * leaves out most unset optional values.
 */
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

#nullable enable

namespace Privobex.Configuration;

/// <summary>
/// Certificate settings taken from the WebServer element: either a file with key and password, or a
/// store lookup by thumbprint or subject.
/// </summary>
public class PrivobexProductCertificateConfiguration
{
    public PrivobexProductCertificateConfiguration()
    {
    }
    /// <summary>
    /// A missing attribute leaves its string null. Location is matched case-insensitively, so
    /// "currentuser" gives CurrentUser, and it falls back to LocalMachine when absent or
    /// unparseable. AllowInvalid is true only for text that parses as true.
    /// </summary>
    internal PrivobexProductCertificateConfiguration(XElement root)
    {
        this.CertFile = (string?)root.Attribute("CertFile");
        this.KeyFile = (string?)root.Attribute("KeyFile");
        this.Password = (string?)root.Attribute("Password");
        this.Subject = (string?)root.Attribute("Subject");
        this.Thumbprint = (string?)root.Attribute("Thumbprint");
        this.Store = (string?)root.Attribute("Store");
        if (Enum.TryParse((string?)root.Attribute("Location"), true, out StoreLocation storeLocation))
            this.Location = storeLocation;
        else
            this.Location = StoreLocation.LocalMachine;
        this.AllowInvalid = (bool.TryParse((string?)root.Attribute("AllowInvalid"), out var ai) && ai);
    }

    public string? CertFile { get; set; }
    public string? KeyFile { get; set; }
    public string? Password { get; set; }
    public string? Subject { get; set; }
    public string? Thumbprint { get; set; }
    /// <summary>
    /// Kept as raw text, unlike PrivobexProductEndpointConfiguration.Store, which is parsed into
    /// StoreName.
    /// </summary>
    public string? Store { get; set; }
    public StoreLocation Location { get; set; }
    public bool AllowInvalid { get; set; }
}

public sealed class PrivobexProductConfigurationFile
{
    public PrivobexProductConfigurationFile()
    {
    }

    /// <summary>
    /// The explicit string? and bool? casts return null for a missing element. The bool? cast
    /// throws FormatException for text that is not a valid boolean.
    /// </summary>
    private PrivobexProductConfigurationFile(XElement root)
    {
        this.ConnectionString = (string?)root.Element("ConnectionString");
        this.PostgresConnectionString = (string?)root.Element("PostgresConnectionString");
        this.OldConnectionString = (string?)root.Element("OldConnectionString");
        this.SupervisorEnabled = (bool?)root.Element("SupervisorEnabled");
        // An explicit Enabled attribute wins. Otherwise Postgres counts as enabled only when
        // ConnectionString is empty and PostgresConnectionString is not. For example, only a
        // Postgres element gives true, and both elements give false.
        this.PostgresEnabled = (bool?)root.Element("PostgresConnectionString")?.Attribute("Enabled") ?? (string.IsNullOrEmpty(this.ConnectionString) && !string.IsNullOrEmpty(this.PostgresConnectionString));
        this.EncryptionKey = AH.CreateSecureString((string?)root.Element("EncryptionKey"));
        // Without a WebServer element, WebServerEnabled stays false, and WebServerUrls,
        // WebServerCertificate and WebServerEndpoints stay null.
        if (root.Element("WebServer") is XElement web)
        {
            this.WebServerEnabled = (bool?)web.Attribute("Enabled") ?? false;
            // Materialized once, so later reads do not re-run the XML query.
            this.WebServerEndpoints = web.Elements("Endpoint").Select(e => new PrivobexProductEndpointConfiguration(e)).ToList().AsReadOnly();
            var urls = (string?)web.Attribute("Urls");
            if (!string.IsNullOrWhiteSpace(urls))
            {
                // Empty entries are dropped: " a ; ;b " gives ["a", "b"].
                var arr = urls.Trim().Split(';').Select(u => u.Trim()).Where(u => !string.IsNullOrEmpty(u)).ToArray();
                this.WebServerUrls = Array.AsReadOnly(arr);
            }
            else
            {
                // A present but blank Urls attribute gives an empty list, not null.
                this.WebServerUrls = [];
            }
            // Reads the WebServer element's own attributes. The result is kept only if it names a
            // file, subject or thumbprint, so a KeyFile or Store alone is dropped.
            var cert = new PrivobexProductCertificateConfiguration(web);
            if (!string.IsNullOrWhiteSpace(cert.CertFile) || !string.IsNullOrWhiteSpace(cert.Subject) || !string.IsNullOrWhiteSpace(cert.Thumbprint))
            {
                this.WebServerCertificate = cert;
            }
            // These stay null when absent, so Save can tell unset apart from false.
            this.IntegratedAuthenticationEnabled = (bool?)web.Attribute("IntegratedAuthenticationEnabled");
            this.UseHttpsRedirection = (bool?)web.Attribute("UseHttpsRedirection");
            this.EnableRequestLogging = (bool?)web.Attribute("EnableRequestLogging");
            this.RequestLoggingDirectory = (string?)web.Attribute("RequestLoggingDirectory");
        }
    }

    public string? ConnectionString { get; set; }
    public string? PostgresConnectionString { get; set; }
    public string? OldConnectionString { get; set; }
    public bool? PostgresEnabled { get; set; }
    /// <summary>
    /// Obsolete as an error: any use fails to compile, and this class neither reads nor writes it.
    /// </summary>
    [Obsolete("Use ConnectionString or PostgresConnectionString", true)]
    public ConnectionStringType? ConnectionStringType { get; set; }
    public SecureString? EncryptionKey { get; set; }
    public bool WebServerEnabled { get; set; }
    public IReadOnlyList<string>? WebServerUrls { get; set; }
    public PrivobexProductCertificateConfiguration? WebServerCertificate { get; set; }
    /// <summary>
    /// Get-only and set only by the XML constructor, so an instance made by the public constructor
    /// has it null.
    /// </summary>
    public IReadOnlyList<PrivobexProductEndpointConfiguration> WebServerEndpoints { get; }
    public bool? IntegratedAuthenticationEnabled { get; set; }
    public bool? UseHttpsRedirection { get; set; }
    public bool? EnableRequestLogging { get; set; }
    public string? RequestLoggingDirectory { get; set; }
    public bool? SupervisorEnabled { get; set; }

    /// <summary>
    /// Returns null for a missing file, including one that vanishes between the check and the open.
    /// A blank name throws ArgumentNullException. Parse errors from Load(Stream) pass through.
    /// </summary>
    public static PrivobexProductConfigurationFile? Load(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentNullException(nameof(fileName));

        if (!File.Exists(fileName))
            return null;

        try
        {
            using var stream = File.OpenRead(fileName);
            return Load(stream);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        catch (DirectoryNotFoundException)
        {
            return null;
        }
    }
    /// <summary>
    /// Only the local name is compared, so a namespaced PrivobexAppConfig root is accepted. Any
    /// other root gives null, and malformed XML throws.
    /// </summary>
    public static PrivobexProductConfigurationFile? Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        var doc = XDocument.Load(stream);
        if (doc.Root?.Name.LocalName != "PrivobexAppConfig")
            return null;

        return new PrivobexProductConfigurationFile(doc.Root);
    }
    public void Save(string fileName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName, nameof(fileName));

        // File.Create replaces any existing content. The stream is disposed here because
        // Save(Stream) leaves it open.
        using var stream = File.Create(fileName);
        this.Save(stream);
    }
    public void Save(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        // leaveOpen keeps the caller's stream open after the writer is disposed. Disposing the
        // writer flushes its 16-character buffer.
        using var writer = new StreamWriter(stream, TalroVel.UTF8Encoding, 16, leaveOpen: true);
        // A null value gives a null element, which the XElement content list skips. An empty
        // string still writes an element.
        XElement? conn = this.ConnectionString != null ? new XElement("ConnectionString", this.ConnectionString) : null;
        XElement? pg = this.PostgresConnectionString != null ? new XElement("PostgresConnectionString", this.PostgresConnectionString) : null;
        if (pg != null)
        {
            // Enabled is written only with a Postgres string, so a PostgresEnabled without one is
            // lost, and on reload the constructor's inference applies.
            if (this.PostgresEnabled.HasValue)
                pg.Add(new XAttribute("Enabled", this.PostgresEnabled));
        }
        XElement? old = this.OldConnectionString != null ? new XElement("OldConnectionString", this.OldConnectionString) : null;
        // Written only when set, so a reload gives null rather than false.
        XElement? supervisor = this.SupervisorEnabled.HasValue? new XElement("SupervisorEnabled", this.SupervisorEnabled) : null;
        // WebServer is always written, even with no URLs. A null list writes Urls="", which reads
        // back as an empty list rather than null.
        var web = new XElement(
            "WebServer",
            new XAttribute("Enabled", this.WebServerEnabled),
            new XAttribute("Urls", string.Join(';', this.WebServerUrls ?? []))
        );
        if (this.WebServerCertificate != null)
        {
            if (!string.IsNullOrWhiteSpace(this.WebServerCertificate.CertFile)) web.Add(new XAttribute("CertFile", this.WebServerCertificate.CertFile));
            if (!string.IsNullOrWhiteSpace(this.WebServerCertificate.KeyFile)) web.Add(new XAttribute("KeyFile", this.WebServerCertificate.KeyFile));
            if (!string.IsNullOrWhiteSpace(this.WebServerCertificate.Password)) web.Add(new XAttribute("Password", this.WebServerCertificate.Password));
            // When both thumbprint and subject are set, only the thumbprint is written, so Subject
            // is gone after a reload.
            if (!string.IsNullOrWhiteSpace(this.WebServerCertificate.Thumbprint))
            {
                web.Add(new XAttribute("Thumbprint", this.WebServerCertificate.Thumbprint));
                // Store (when set) and Location are written only alongside a thumbprint or subject;
                // a certificate given only by file never records them.
                web.Add(this.WebServerCertificate.Store != null ? new XAttribute("Store", this.WebServerCertificate.Store) : null);
                web.Add(new XAttribute("Location", this.WebServerCertificate.Location));
            }
            else if (!string.IsNullOrWhiteSpace(this.WebServerCertificate.Subject))
            {
                web.Add(new XAttribute("Subject", this.WebServerCertificate.Subject));
                web.Add(this.WebServerCertificate.Store != null ? new XAttribute("Store", this.WebServerCertificate.Store) : null);
                web.Add(new XAttribute("Location", this.WebServerCertificate.Location));
            }
            // Written only when true, since a missing attribute already reads back as false.
            if (this.WebServerCertificate.AllowInvalid)
            {
                web.Add(new XAttribute("AllowInvalid", this.WebServerCertificate.AllowInvalid.ToString()));
            }
        }
        // Endpoints become child elements. A null list adds nothing.
        web.Add(this.WebServerEndpoints?.Select(e => e.ToXElement()));
        // The optional flags below are written only when they have a value, keeping unset and
        // false apart on reload.
        if (this.UseHttpsRedirection.HasValue)
        {
            web.Add(new XAttribute("UseHttpsRedirection", this.UseHttpsRedirection.ToString()));
        }

        if (this.IntegratedAuthenticationEnabled.HasValue)
        {
            web.Add(new XAttribute("IntegratedAuthenticationEnabled", this.IntegratedAuthenticationEnabled.ToString()));
        }

        if (this.EnableRequestLogging.HasValue)
        {
            web.Add(new XAttribute("EnableRequestLogging", this.EnableRequestLogging.ToString()));
        }
        if (this.RequestLoggingDirectory != null)
        {
            web.Add(new XAttribute("RequestLoggingDirectory", this.RequestLoggingDirectory));
        }
        // Children are written in this order, with null ones skipped. EncryptionKey is always
        // written, and it is empty when AH.Unprotect returns null.
        var root = new XDocument(
            new XElement(
                "PrivobexAppConfig",
                conn,
                old,
                pg,
                supervisor,
                new XElement("EncryptionKey", AH.Unprotect(this.EncryptionKey) ?? string.Empty),
                web
            )
        );
        root.Save(writer);
    }
}

/// <summary>
/// One Endpoint child of WebServer, with its own URL and certificate settings.
/// </summary>
public sealed class PrivobexProductEndpointConfiguration
{
    public PrivobexProductEndpointConfiguration()
    {
    }
    internal PrivobexProductEndpointConfiguration(XElement root)
    {
        this.Url = (string?)root.Attribute("Url");
        this.CertFile = (string?)root.Attribute("CertFile");
        this.KeyFile = (string?)root.Attribute("KeyFile");
        this.Password = (string?)root.Attribute("Password");
        this.Subject = (string?)root.Attribute("Subject");
        // Store is parsed case-insensitively and left at default(StoreName) when missing or
        // unparseable.
        if (Enum.TryParse((string?)root.Attribute("Store"), true, out StoreName sn))
            this.Store = sn;
        if (Enum.TryParse((string?)root.Attribute("Location"), true, out StoreLocation storeLocation))
            this.Location = storeLocation;
        else
            this.Location = StoreLocation.LocalMachine;
        this.AllowInvalid = (bool.TryParse((string?)root.Attribute("AllowInvalid"), out var ai) && ai);
    }
    /// <summary>
    /// Writes the attributes the constructor reads; null strings are left out, and AllowInvalid is
    /// written only when true.
    /// </summary>
    internal XElement ToXElement() => new(
        "Endpoint",
        this.Url != null ? new XAttribute("Url", this.Url) : null,
        this.CertFile != null ? new XAttribute("CertFile", this.CertFile) : null,
        this.KeyFile != null ? new XAttribute("KeyFile", this.KeyFile) : null,
        this.Password != null ? new XAttribute("Password", this.Password) : null,
        this.Subject != null ? new XAttribute("Subject", this.Subject) : null,
        new XAttribute("Store", this.Store),
        new XAttribute("Location", this.Location),
        this.AllowInvalid ? new XAttribute("AllowInvalid", this.AllowInvalid.ToString()) : null
    );

    public string? Url { get; set; }
    public string? CertFile { get; set; }
    public string? KeyFile { get; set; }
    public string? Password { get; set; }
    public string? Subject { get; set; }
    /// <summary>
    /// Unlike the WebServer certificate, Store and Location are always written for an endpoint.
    /// </summary>
    public StoreName Store { get; set; }
    public StoreLocation Location { get; set; }
    public bool AllowInvalid { get; set; }
}
