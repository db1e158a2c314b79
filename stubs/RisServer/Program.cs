// Plain stand-in of the remote service that the vision component (PMVision, through
// RIS2.PMHelper.SendScene) sends scenes to. The real service commands other machines and is not
// rebuilt; this one only stores and prints what it receives.
//
// It reads PMHost, PMPort, PMRISUrl, PMUser and PMPassword from PickMasterSettings.xml (beside the
// assemblies, through XmlHelper.GetConfigValue) and listens on http://{PMHost}:{PMPort}{PMRISUrl}/.
// - A request without Basic credentials PMUser:PMPassword gets 401 with a Basic challenge and a
//   short error body.
// - PUT .../sendscene/?projectpath=P stores the body as P/scene_N.xml (N after the scene files
//   already there), answers 200 and prints "scene FILE: K positions", then one line per position.
//   The file holds the bytes as received: UTF-8, as its declaration says.
// - A body that is not a scene gets 400 and is not stored; any other request gets 404.
// It prints one line when it listens and one per refused request, and runs until stopped.
namespace RisServer
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;
    using PickMasterPP.Common;

    public static class Program
    {
        private const string Realm = "RIS";

        public static int Main()
        {
            string path = "/" + XmlHelper.GetConfigValue("PMRISUrl").Trim('/');
            string prefix = "http://" + XmlHelper.GetConfigValue("PMHost") + ":" + XmlHelper.GetConfigValue("PMPort") + path.TrimEnd('/') + "/";
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                XmlHelper.GetConfigValue("PMUser") + ":" + XmlHelper.GetConfigValue("PMPassword")));

            // Anonymous listening: the Authorization header is checked here, so that the 401
            // carries an error body that the caller can log.
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("RisServer listening on " + prefix);
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, path.TrimEnd('/') + "/sendscene", expected);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    TryAnswer(context.Response, 500, "Internal error: " + ex.Message);
                }
            }
            return 0;
        }

        private static void Handle(HttpListenerContext context, string scenePath, string expected)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            if (request.Headers["Authorization"] != expected)
            {
                Console.WriteLine("refused " + request.HttpMethod + " " + request.Url.PathAndQuery + ": 401");
                response.AddHeader("WWW-Authenticate", "Basic realm=\"" + Realm + "\"");
                Answer(response, 401, "Unauthorized: wrong or missing credentials.");
                return;
            }

            string projectPath = request.QueryString["projectpath"];
            if (request.HttpMethod != "PUT" || request.Url.AbsolutePath.TrimEnd('/') != scenePath || string.IsNullOrEmpty(projectPath))
            {
                Answer(response, 404, "Not found: " + request.HttpMethod + " " + request.Url.PathAndQuery);
                return;
            }

            // The bytes are stored as they came; the caller writes them as UTF-8.
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                bytes = memory.ToArray();
            }
            string body = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

            // Everything is parsed before anything is stored: a body that is not a scene is refused.
            string[] lines;
            try
            {
                XElement project = XDocument.Parse(body).Root;
                XElement scene = project.Element("Scene");
                if (project.Name != "Project" || scene == null)
                {
                    throw new FormatException("no Project/Scene element");
                }
                lines = scene.Elements("Position").Select(Describe).ToArray();
            }
            catch (Exception ex)
            {
                Answer(response, 400, "Bad scene: " + ex.Message);
                return;
            }

            Directory.CreateDirectory(projectPath);
            int last = Directory.GetFiles(projectPath, "scene_*.xml")
                .Select(f => Path.GetFileNameWithoutExtension(f).Substring("scene_".Length))
                .Select(n => int.TryParse(n, NumberStyles.None, CultureInfo.InvariantCulture, out int v) ? v : 0)
                .DefaultIfEmpty(0).Max();
            string file = Path.Combine(projectPath, "scene_" + (last + 1).ToString(CultureInfo.InvariantCulture) + ".xml");
            File.WriteAllBytes(file, bytes);

            Console.WriteLine("scene " + file + ": " + lines.Length + " positions");
            foreach (string line in lines)
            {
                Console.WriteLine(line);
            }
            Answer(response, 200, "Stored " + file);
        }

        private static string Describe(XElement position)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "  item {0} x {1} y {2} z {3} mm, angles {4} {5} {6}, level {7}",
                (string)position.Element("Item"),
                Number(position, "XPos"), Number(position, "YPos"), Number(position, "ZPos"),
                Number(position, "XAngle"), Number(position, "YAngle"), Number(position, "ZAngle"),
                Number(position, "Level"));
        }

        private static double Number(XElement position, string name)
        {
            XElement element = position.Element(name);
            return element == null ? double.NaN : double.Parse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static void Answer(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void TryAnswer(HttpListenerResponse response, int status, string text)
        {
            try
            {
                Answer(response, status, text);
            }
            catch (Exception)
            {
                // The connection is gone; nothing left to tell.
            }
        }
    }
}
