/*
 * Presents the files of a form request as a read-only list of AhHttpPostedFile. Each lookup or
 * enumeration wraps the native file in a new object tied to the request's response, and reading
 * Count or any file parses the form if it has not been parsed yet.
 */
using System.Collections.Generic;
using System.Collections;
using Microsoft.AspNetCore.Http;

namespace Privobex.Web;

public sealed class AhHttpFileCollection : IReadOnlyList<AhHttpPostedFile>
{
    /// <summary>
    /// Shared instance with no request: Count is 0, enumeration yields nothing and both indexers
    /// return null.
    /// </summary>
    public static readonly AhHttpFileCollection Empty = new();

    private readonly HttpRequest request;

    private AhHttpFileCollection()
    {
    }

    internal AhHttpFileCollection(HttpRequest request)
    {
        this.request = request;
    }

    public int Count => this.request?.Form.Files.Count ?? 0;

    public AhHttpPostedFile this[string name]
    {
        get
        {
            var postedFile = this.request?.Form.Files[name];
            // Null when no file has that name, or when there is no request.
            if (postedFile == null)
                return null;

            return new AhHttpPostedFile(postedFile, this.request.HttpContext.Response);
        }
    }

    public AhHttpPostedFile this[int index]
    {
        get
        {
            var postedFile = this.request?.Form.Files[index];
            if (postedFile == null)
                return null;

            return new AhHttpPostedFile(postedFile, this.request.HttpContext.Response);
        }
    }

    public IEnumerator<AhHttpPostedFile> GetEnumerator()
    {
        if (this.request == null)
            yield break;

        foreach (var file in this.request.Form.Files)
            yield return new AhHttpPostedFile(file, this.request.HttpContext.Response);
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
