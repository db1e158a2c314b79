using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace PickMasterSimulation.Modeling.RIS2
{
	/// <summary>
	/// Helper class in order to contact PickMaster Http Interface and Http Service
	/// </summary>
	public static class PMHelper
	{
		/// <summary>
		/// Credentials, cookies and the URL are read from configuration once, when the class is
		/// first used, and are shared by all requests.
		/// </summary>
		static NetworkCredential Credential = new NetworkCredential(PickMasterPP.Common.XmlHelper.GetConfigValue("PMUser"), PickMasterPP.Common.XmlHelper.GetConfigValue("PMPassword"));
		static CookieContainer Cookies = new CookieContainer();
        static string PMUrl = "http://" + PickMasterPP.Common.XmlHelper.GetConfigValue("PMHost") + ":" + PickMasterPP.Common.XmlHelper.GetConfigValue("PMPort") +
			PickMasterPP.Common.XmlHelper.GetConfigValue("PMRISUrl");
		/// <summary>
		/// The first argument is the action path segment and the second is the project path query
		/// value, URL encoded.
		/// </summary>
		static string ProjectRequestFormat = PMUrl + "/{0}/?projectpath={1}";

		/// <summary>
		/// Converts a Scene to an XML file and attaches to the body of an http request message
		/// Stores the scene scene on path for simulated inputs - sends simulated input one item at a time (XML).
		/// </summary>
		/// <param name="positions">flattened item positions of all pick scenes</param>
		/// <param name="positionSourceId">ID of the Positions Source used to trasnform the item position to robot WorkArea coordinates</param>
		/// <param name="projectPath">path where the simulated inputs are stored</param>
		public static async Task SendScene(ItemPosition[] positions, Guid positionSourceId, string projectPath)
		{
			var scene = new Scene(projectPath, positions, positionSourceId);
			await ProjectRequestString("sendscene", projectPath, scene.CreateXMLBody(), false);
		}

		private static async Task<string> ProjectRequestString(string action, string projectPath, bool get)
		{
			return await ProjectRequestString(action, projectPath, null, get);
		}

		private static async Task<string> ProjectRequestString(string action, string projectPath, string xmlBody, bool get)
		{
			return await RequestString(string.Format(ProjectRequestFormat, action, Uri.EscapeDataString(projectPath)), get, xmlBody);
		}

		private static async Task<string> RequestString(string url, bool get)
		{
			return await RequestString(url, get, null);
		}

		private static async Task<string> RequestString(string url, bool get, string xmlBody)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.PreAuthenticate = true;
			request.Credentials = Credential;
			request.CookieContainer = Cookies;
			// Every non-GET request is sent as PUT, and a body is written only for PUT with a
			// non-empty body.
			request.Method = get ? "GET" : "PUT";
			string xml = string.Empty;
			// Process http request.
			try
			{
				if (!get && !string.IsNullOrEmpty(xmlBody))
				{
					var byteArray = Encoding.UTF8.GetBytes(xmlBody);
					using (var requestStream = await request.GetRequestStreamAsync())
					{
						await requestStream.WriteAsync(byteArray, 0, byteArray.Length);
					}
				}

				using (var response = await request.GetResponseAsync() as HttpWebResponse)
				{
					if (request.HaveResponse && response != null)
					{
						using (var reader = new StreamReader(response.GetResponseStream()))
						{
							xml = await reader.ReadToEndAsync();
						}
					}
				}
			}
			catch (WebException webEx)
			{
				if (webEx.Response != null)
				{
					using (var errorResponse = (HttpWebResponse)webEx.Response)
					{
						using (var reader = new StreamReader(errorResponse.GetResponseStream()))
						{
							PickMasterPP.Common.Helper.OutputLog(reader.ReadToEnd(), ABB.Robotics.RobotStudio.LogMessageSeverity.Error);
						}
					}
				}
				else
				{
					PickMasterPP.Common.Helper.OutputLog(webEx.Message, ABB.Robotics.RobotStudio.LogMessageSeverity.Error);
				}
				// The caller learns that the request failed.
				throw;
			}
			return xml;
		}
	}
}
