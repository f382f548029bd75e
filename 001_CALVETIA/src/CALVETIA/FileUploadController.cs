/*
 * Accepts a multipart upload, saves each file part into a new GUID-named folder under
 * App_Data/uploads, and replies with one "folder/name#" string per saved file. Post creates the
 * folder and passes it to MyMultipartFormDataStreamProvider. That provider's GetLocalFileName
 * chooses each part's stored name. A continuation then reads the provider's FileData to build the
 * reply.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace CALVETIA
{
    public class FileUploadController : ApiController
    {
        public Task<IEnumerable<string>> Post()
        {
            if (!Request.Content.IsMimeMultipartContent())
            {
                // A request whose body is not multipart gets a 406 before any folder is created.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotAcceptable, "Invalid Request!"));
            }

           
            var directory = Guid.NewGuid();
            string root = HttpContext.Current.Server.MapPath("~/App_Data/uploads");
            // Each request gets a new GUID folder, so uploads from separate requests stay apart
            // even when their file names are the same.
            Directory.CreateDirectory(root + "/" + directory.ToString());
            root = root + "/" + directory.ToString();

            var streamProvider = new MyMultipartFormDataStreamProvider(root);

            var task = Request.Content.ReadAsMultipartAsync(streamProvider).ContinueWith<IEnumerable<string>>(t =>
            {

                // A failed or cancelled read turns into a 500 response instead of a list.
                if (t.IsFaulted || t.IsCanceled)
                    throw new HttpResponseException(HttpStatusCode.InternalServerError);

                IEnumerable<string> fileInfo = streamProvider.FileData.Select(i =>
                {
                    var info = new FileInfo(i.LocalFileName);
                    // The reply names the folder GUID, a slash, the stored file name and a
                    // trailing '#', e.g. "<guid>/a.pdf#".
                    return directory + "/" + info.Name + "#";
                });
                return fileInfo;

            }

            );

            return task;

        }

    }

    public class MyMultipartFormDataStreamProvider : MultipartFormDataStreamProvider
    {
        public MyMultipartFormDataStreamProvider(string path)
            : base(path)
        { }

        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            string filename = "";
            if (!string.IsNullOrWhiteSpace(headers.ContentDisposition.FileName))
            {
                filename = headers.ContentDisposition.FileName;
            }
            else
            {
                filename = Guid.NewGuid().ToString() + ".data";
            }

            // Quotes are removed and only the last path segment is kept, so a client name such as
            // "C:\docs\a.pdf" is stored as a.pdf inside root. A blank name gets a GUID plus
            // ".data" instead.
            return Path.GetFileName(filename.Replace("\"", string.Empty));
        }
    }
}
