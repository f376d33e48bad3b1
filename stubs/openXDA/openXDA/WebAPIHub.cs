// Stand-in for openXDA's DataPusher WebAPIHub client (openXDA.DataPusher): each call is an HTTP request
// to the openXDA address, with the user's name and password sent as Basic authentication. The stand-in
// openXDA server (stubs/openXDA/openXDA.Server) answers these requests; an error answer throws.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using GSF.Security.Model;
using Newtonsoft.Json.Linq;
using openXDA.Model;

namespace openXDA.DataPusher
{
    public static class WebAPIHub
    {
        #region [ Members ]

        private static readonly HttpClient Client = new HttpClient();

        #endregion

        #region [ Methods ]

        /// <summary>
        /// The table's records that match the where text, as objects of the openXDA.Model type the table is named after.
        /// </summary>
        public static IEnumerable<dynamic> GetRecordsWhere(string instance, string tableName, string whereClause, UserAccount userAccount)
        {
            Type recordType = typeof(Meter).Assembly.GetType($"{typeof(Meter).Namespace}.{tableName}", true);

            return JArray.Parse(Send(HttpMethod.Post, instance, $"api/{tableName}/Where", whereClause, userAccount))
                .Select(record => record.ToObject(recordType))
                .ToList();
        }

        public static int CreateRecord(string instance, string tableName, JObject record, UserAccount userAccount)
        {
            return int.Parse(Send(HttpMethod.Post, instance, $"api/{tableName}/Create", record.ToString(), userAccount));
        }

        public static void UpdateRecord(string instance, string tableName, JObject record, UserAccount userAccount)
        {
            Send(HttpMethod.Put, instance, $"api/{tableName}/Update", record.ToString(), userAccount);
        }

        public static void ProcessFileGroup(string instance, JObject record, UserAccount userAccount)
        {
            Send(HttpMethod.Post, instance, "api/ProcessFileGroup", record.ToString(), userAccount);
        }

        private static string Send(HttpMethod method, string instance, string path, string content, UserAccount userAccount)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(method, new Uri(new Uri(instance), path)))
            {
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userAccount.Name}:{userAccount.Password}"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                request.Content = new StringContent(content, Encoding.UTF8);

                using (HttpResponseMessage response = Client.Send(request))
                using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    string answer = reader.ReadToEnd();

                    if (!response.IsSuccessStatusCode)
                        throw new InvalidOperationException($"openXDA answered {(int)response.StatusCode} to {method} {path}: {answer}");

                    return answer;
                }
            }
        }

        #endregion
    }
}
