/*
 * Wraps one uploaded form file, exposing its metadata and giving access to its content.
 */
using System.IO;
using Microsoft.AspNetCore.Http;

namespace Privobex.Web;

public sealed class AhHttpPostedFile
{
    private readonly IFormFile file;
    private readonly HttpResponse response;

    internal AhHttpPostedFile(IFormFile file, HttpResponse response)
    {
        this.file = file;
        this.response = response;
    }

    public string Name => this.file.Name;
    public string FileName => this.file.FileName;
    public string ContentType => this.file.ContentType;
    public long ContentLength => this.file.Length;
    public Stream InputStream
    {
        get
        {
            // Each access opens a new stream; the response disposes it when the request ends, so
            // callers need not close it.
            var stream = this.file.OpenReadStream();
            this.response.RegisterForDispose(stream);
            return stream;
        }
    }

    public void SaveAs(string fileName)
    {
        // Reads from a fresh stream, so it works even after InputStream was read, and creates or
        // overwrites the target file.
        using var stream = this.file.OpenReadStream();
        using var file = File.Create(fileName);
        stream.CopyTo(file);
    }
}
