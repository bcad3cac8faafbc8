/*
 * Renders a file input whose name is the post key and, when a valid post is processed, takes the
 * file posted under that same key from the current request, keeping its stream and client file
 * name.
 */
using System.IO;
using System.Web;

#nullable enable

namespace Privobex.Web.Controls
{
    public sealed class SimpleFileUpload : ISimpleControl, ISimplePostControl
    {
        private string? name;

        public ClassCollection Classes { get; } = new ClassCollection();
        public bool Visible { get; set; } = true;

        public Stream? UploadedFile { get; private set; }
        public string? FileName { get; private set; }

        bool ISimplePostControl.IsParticipatingInPost => this.Visible;
        string? ISimplePostControl.Key
        {
            get => this.name;
            set => this.name = value;
        }

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.WriteStartTag("input");

            writer.WriteAttribute("type", "file");
            writer.WriteAttribute("name", this.name!);
            writer.WriteClassAttribute(this.Classes);

            writer.WriteEndTag();
        }
        void ISimplePostControl.ProcessValidPost()
        {
            var files = HttpContextThatWorksOnLinux.Current?.GetPostedFiles();
            if (files == null)
                return;

            // The key written as the input's name also picks the file here, so both must hold the
            // same value.
            var file = files[this.name!];
            if (file == null)
                return;

            this.UploadedFile = file.InputStream;
            this.FileName = file.FileName;
        }
        /// <summary>
        /// The file arrives through ProcessValidPost rather than as a string value, so nothing is
        /// set here.
        /// </summary>
        void ISimplePostControl.SetValue(string value)
        {
        }
    }
}
