// Stand-in for the product's web site: serves the ClientBin files and answers the LanteTor service
// (POST /LanteTor/{Operation}, JSON array of arguments) from a state seeded by LanteTorData.json.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LanteTorSite
{
    /// <summary>Start: dotnet run --project stubs/LanteTorSite -- --urls http://127.0.0.1:5080 [--data FILE]</summary>
    public static class Program
    {
        /// <summary>
        /// Build reads the data text from the --data file or the embedded LanteTorData.json and
        /// wraps it in one SiteState, registered as a singleton. It maps GET routes for the
        /// settings JSON, the info log, the workspace XML for each screen size, images and the xap.
        /// It also maps one POST route. That route parses the body as a JSON array (bad JSON gives
        /// an empty array), answers 404 for a name missing from Operations.Table, and runs the
        /// operation under the state's lock. Main runs the site and blocks, printing its address
        /// once started. Start returns a started site without blocking, and port 0 lets Address
        /// report the port it was given. Every image request gets the same generated PNG. The xap
        /// is built from the dll beside the site and then cached, and without that dll the route
        /// gives 404.
        /// </summary>
        public static void Main(string[] args)
        {
            WebApplication app = Build(args);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("LanteTor site: " + Address(app)));
            app.Run();
        }

        /// <summary>Builds and starts the site (port 0 = a free port); its state is the app's SiteState service.</summary>
        public static WebApplication Start(string url = "http://127.0.0.1:0", string dataFile = null)
        {
            WebApplication app = Build(dataFile == null ? new[] { "--urls", url } : new[] { "--urls", url, "--data", dataFile });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The address a started site listens on, e.g. http://127.0.0.1:40123/ .</summary>
        public static string Address(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";

        /// <summary>The site, not started: --urls (default http://127.0.0.1:5080), --data (default: embedded LanteTorData.json).</summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            b.Logging.ClearProviders();
            if (string.IsNullOrEmpty(b.Configuration["urls"])) b.WebHost.UseUrls("http://127.0.0.1:5080");
            string strData = b.Configuration["data"];
            if (strData == null)
                using (StreamReader sr = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("LanteTorData.json"))) strData = sr.ReadToEnd();
            else strData = File.ReadAllText(strData);
            SiteState s = new SiteState(strData);
            b.Services.AddSingleton(s);
            WebApplication app = b.Build();
            app.MapGet("/ClientBin/Settings.json", () => Results.Text(s.Locked(() => new JsonObject
                { ["Settings"] = s.Obj("Settings").DeepClone(), ["Messages"] = s.Obj("Messages").DeepClone(), ["Logout"] = s.Obj("Logout").DeepClone() }.ToJsonString()), "application/json"));
            app.MapGet("/ClientBin/Files/InfoLog.xml", () => Results.Text(s.Locked(() => new XElement("InfoLog", s.Obj("InfoLogModules")
                .Select(kv => new XElement("Menu", new XAttribute("Name", kv.Key), new XAttribute("State", (string)kv.Value)))).ToString()), "text/xml"));
            app.MapGet("/ClientBin/Files/{file}", (string file) =>
            {
                Match m = Regex.Match(file, @"^(\d+x\d+)\.IxtaVel\.xml$");
                return m.Success ? Results.Text(s.Locked(() => Workspace(s, m.Groups[1].Value)), "text/xml") : Results.NotFound();
            });
            app.MapGet("/ClientBin/images/{**name}", () => Results.Bytes(Png, "image/png"));
            app.MapGet("/ClientBin/IxtaVel.Trading.xap", () => Xap() is byte[] x ? Results.Bytes(x, "application/x-silverlight-app") : Results.NotFound());
            app.MapPost("/LanteTor/{op}", async (string op, HttpRequest req) =>
            {
                JsonArray lstArgs;
                try { lstArgs = await JsonNode.ParseAsync(req.Body) as JsonArray ?? new JsonArray(); }
                catch (JsonException) { lstArgs = new JsonArray(); }
                if (!Operations.Table.TryGetValue(op, out Func<Call, JsonNode> fn)) return Results.NotFound("Unknown operation " + op);
                string strRoot = req.Scheme + "://" + req.Host + "/";
                return Results.Text(s.Locked(() => fn(new Call(s, lstArgs, strRoot)).ToJsonString()), "application/json");
            });
            return app;
        }

        /// <summary>A 1x1 transparent PNG, served for every image.</summary>
        public static readonly byte[] Png = MakePng();

        static byte[] MakePng()
        {
            MemoryStream ms = new MemoryStream(), z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(new byte[5]);
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void W(uint n) => ms.Write(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n });
            foreach ((string t, byte[] d) in new[] { ("IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 }), ("IDAT", z.ToArray()), ("IEND", new byte[0]) })
            {
                byte[] td = Encoding.ASCII.GetBytes(t).Concat(d).ToArray();
                uint crc = 0xFFFFFFFF;
                foreach (byte x in td) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
                W((uint)d.Length); ms.Write(td); W(crc ^ 0xFFFFFFFF);
            }
            return ms.ToArray();
        }

        static byte[] bXap;

        /// <summary>IxtaVel.Trading.xap: AppManifest.xaml and IxtaVel.Trading.dll (from the site's folder); null when it is missing.</summary>
        static byte[] Xap()
        {
            string strDll = Path.Combine(AppContext.BaseDirectory, "IxtaVel.Trading.dll");
            if (bXap != null || !File.Exists(strDll)) return bXap;
            MemoryStream ms = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                using (StreamWriter sw = new StreamWriter(zip.CreateEntry("AppManifest.xaml").Open()))
                    sw.Write("<Deployment xmlns=\"http://schemas.microsoft.com/client/2007/deployment\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" "
                        + "EntryPointAssembly=\"IxtaVel.Trading\" EntryPointType=\"IxtaVel.Trading.Footer\" RuntimeVersion=\"5.0.61118.0\"><Deployment.Parts>"
                        + "<AssemblyPart x:Name=\"IxtaVel.Trading\" Source=\"IxtaVel.Trading.dll\" /></Deployment.Parts></Deployment>");
                using (Stream st = zip.CreateEntry("IxtaVel.Trading.dll").Open()) st.Write(File.ReadAllBytes(strDll));
            }
            return bXap = ms.ToArray();
        }

        /// <summary>The default workspace of a screen size (data file's Workspaces[size] or ["default"]): the XML DataContractSerializer
        /// writes for List&lt;IxtaVel.Common.UIFactoryObject&gt; (members in ordinal order).</summary>
        static string Workspace(SiteState s, string strSize)
        {
            XNamespace ns = "http://schemas.datacontract.org/2004/07/IxtaVel.Common", nsi = "http://www.w3.org/2001/XMLSchema-instance";
            JsonArray lst = (s.Obj("Workspaces")[strSize] ?? s.Obj("Workspaces")["default"]) as JsonArray ?? new JsonArray();
            return new XElement(ns + "ArrayOfUIFactoryObject", new XAttribute(XNamespace.Xmlns + "i", nsi), lst.OfType<JsonObject>().Select(o =>
                new XElement(ns + "UIFactoryObject", new XElement(ns + "IsSelected", Call.Str(o["IsSelected"]) ?? "false"),
                    new XElement(ns + "MenuItem", (o["MenuItem"] as JsonObject ?? new JsonObject()).OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => new XElement(ns + kv.Key, Call.Str(kv.Value)))),
                    new XElement(ns + "Params", new XAttribute(nsi + "nil", "true"))))).ToString();
        }
    }
}
