// Stand-in for HP's remote support services (CQS, solution finding, OCV and the QARI proxy),
// which can't be had here: a small HttpListener server that answers from the JSON files in data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using VellaTia.Builders;

namespace VellaTia.Services
{
    public class Services : IDisposable
    {
        static readonly string[] Colours = { "Black", "Cyan", "Magenta", "Yellow" };
        readonly string _dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();
        readonly HttpListener _listener = new HttpListener();

        public string UploadPath { get; private set; }

        public Services(string prefix, string uploadPath)
        {
            UploadPath = uploadPath ?? Path.Combine(Path.GetTempPath(), "qari-uploads");
            Directory.CreateDirectory(UploadPath);
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Services <prefix> [<uploads folder>]");
                return;
            }
            var services = new Services(args[0], args.Length > 1 ? args[1] : null);
            Console.WriteLine("Serving {0}, uploads go to {1}", args[0], services.UploadPath);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var query = request.QueryString;
            object answer;

            if (path.EndsWith("/IOGProxy/CQS"))
                answer = Load<List<CQSResult>>("offers.json")
                    .Where(offer => offer.attributesField.All(attribute => query[attribute.keyField] == attribute.valueField));
            else if (path.EndsWith("/solutions/documentList"))
                answer = Load<List<SolutionDocument>>("documents.json")
                    .Where(document => document.Signature.Properties.All(property => query[property.Key] == property.Value)
                        && Matches(query["lc"], document.lc) && Matches(query["cc"], document.cc));
            else if (path.EndsWith("/OCVProxy/api/ocv/post") && request.HttpMethod == "POST")
                answer = ReadParts(request).Select(part => CheckSupplies(part, request.Headers["Accept-Language"])).ToList();
            else if (path.EndsWith("/qariproxy/api/Upload/Post") && request.HttpMethod == "POST")
            {
                ReadParts(request).ForEach(Store);
                return;
            }
            else
            {
                response.StatusCode = 404;
                return;
            }

            response.ContentType = "application/json";
            using (var writer = new StreamWriter(response.OutputStream))
                writer.Write(_serializer.Serialize(answer));
        }

        static bool Matches(string asked, string value)
        {
            return asked == null || string.Equals(asked, value, StringComparison.OrdinalIgnoreCase);
        }

        T Load<T>(string fileName)
        {
            return _serializer.Deserialize<T>(File.ReadAllText(Path.Combine(_dataPath, fileName)));
        }

        static List<HttpContent> ReadParts(HttpListenerRequest request)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            return content.ReadAsMultipartAsync().Result.Contents.ToList();
        }

        static string FileName(HttpContent part)
        {
            return part.Headers.ContentDisposition.FileName.Trim('"');
        }

        object CheckSupplies(HttpContent part, string language)
        {
            var known = Load<List<string>>("supplies.json");
            var supplies = new Dictionary<string, object>();
            var document = XDocument.Parse(part.ReadAsStringAsync().Result);

            foreach (var marker in document.Descendants().Where(e => e.Name.LocalName == "MarkerColor" && Colours.Contains(e.Value)))
            {
                var id = marker.Parent.Elements().FirstOrDefault(e => e.Name.LocalName == "ConsumableUniqueID");
                if (id == null)
                    continue;
                supplies[marker.Value] = new
                {
                    SupplyUniqueId = id.Value,
                    Result = known.Contains(id.Value) ? "Genuine" : "Unknown",
                    Description = "Checked in " + language
                };
            }

            return new { Key = FileName(part), Value = new { Supplies = supplies } };
        }

        void Store(HttpContent part)
        {
            var fileName = Path.GetFileName(FileName(part));
            var filePath = Path.Combine(UploadPath, fileName);
            File.WriteAllBytes(filePath, part.ReadAsByteArrayAsync().Result);

            using (var zip = new ZipFile(filePath))
                Console.WriteLine("Received {0}: {1}", fileName, string.Join(", ", zip.Cast<ZipEntry>().Select(entry => entry.Name)));
        }
    }
}
