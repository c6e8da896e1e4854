/*
 * Helpers for the agent: a hex MD5 digest of a string's UTF-8 bytes, and a JSON call to the server
 * whose base address comes from the server setting in the application config.
 */
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using RestSharp;

namespace RaltaBex
{
    static class Functions
    {
        public static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Each hash byte becomes two lowercase hex digits, so the result is always 32
                // characters.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public static IRestResponse API(string endpoint, Method method, object body)
        {
            var client = new RestClient(ConfigurationManager.AppSettings["server"]);
            var request = new RestRequest(endpoint, method);
            if (body != null)
            {
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            }
            IRestResponse response = client.Execute(request);
            // Any status but 200 gives null, including 204 No Content, so callers read null as no
            // result.
            return response.StatusCode == HttpStatusCode.OK ? response : null;
        }
    }
}
