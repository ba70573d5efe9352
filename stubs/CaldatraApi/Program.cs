// STAND-IN: the parts web service (PartsMicroficheFinder) that the shims and
// MicroficheServerCore ask for stock. It is not the real service: it answers the two
// GetMicrofichePartsInquiry paths on a loopback port from a JSON parts data file.
// Usage: mono CaldatraApi.exe PORT DATAFILE FEDAUTH
// DATAFILE is a JSON array of parts: {"CatalogCodeValue":"HON","PartNumber":"...","Description":...}
// with the reply fields of MicroFichePartsInquiry; CatalogCodeValue is optional and, when given,
// must match the request's catalogCodeValue. A request without the FedAuth cookie FEDAUTH gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldatraApi
{
    internal static class Program
    {
        private const string ApiPath = "/api/PartsMicroficheFinder/";

        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: CaldatraApi PORT DATAFILE FEDAUTH");
                return 2;
            }
            var parts = JArray.Parse(File.ReadAllText(args[1])).Cast<JObject>().ToList();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("CaldatraApi listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, parts, args[2]);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        private static void Answer(HttpListenerContext context, List<JObject> parts, string fedAuth)
        {
            var request = context.Request;
            var response = context.Response;
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery);
            var cookie = request.Cookies["FedAuth"];
            string body;
            if (cookie == null || cookie.Value != fedAuth)
            {
                response.StatusCode = 401;
                body = "Unauthorized";
            }
            else if (request.HttpMethod != "GET" || !request.Url.AbsolutePath.StartsWith(ApiPath))
            {
                response.StatusCode = 404;
                body = "Not found";
            }
            else
            {
                var catalog = request.QueryString["catalogCodeValue"] ?? string.Empty;
                var partNumbers = (request.QueryString["partNumber"] ?? string.Empty).Split('|');
                switch (request.Url.AbsolutePath.Substring(ApiPath.Length))
                {
                    case "GetMicrofichePartsInquiryMultiple":
                        // Only the parts that are found are listed.
                        body = new JArray(partNumbers.Select(p => Find(parts, catalog, p)).Where(p => p != null)).ToString(Formatting.None);
                        break;
                    case "GetMicrofichePartsInquiry":
                        var found = Find(parts, catalog, partNumbers[0]);
                        body = (found ?? new JObject { ["PartNumber"] = partNumbers[0], ["IsFound"] = false }).ToString(Formatting.None);
                        break;
                    default:
                        response.StatusCode = 404;
                        body = "Not found";
                        break;
                }
                response.ContentType = "application/json";
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        // A part of the data file with this number (any case) and, where it names one, this catalog.
        private static JObject Find(List<JObject> parts, string catalog, string partNumber)
        {
            var part = parts.FirstOrDefault(p =>
                string.Equals((string)p["PartNumber"], partNumber, StringComparison.OrdinalIgnoreCase) &&
                (p["CatalogCodeValue"] == null || string.Equals((string)p["CatalogCodeValue"], catalog, StringComparison.OrdinalIgnoreCase)));
            if (part == null)
            {
                return null;
            }
            var reply = (JObject)part.DeepClone();
            reply.Remove("CatalogCodeValue");
            reply["IsFound"] = true;
            return reply;
        }
    }
}
