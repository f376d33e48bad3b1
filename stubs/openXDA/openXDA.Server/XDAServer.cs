// Stand-in for the openXDA server: serves the stand-in WebAPIHub client's requests over HTTP.
//   POST api/{table}/Where    body: where text   -> the matching records (JSON array)
//   POST api/{table}/Create   body: JSON record  -> the record's new ID
//   PUT  api/{table}/Update   body: JSON record  -> replaces the stored record with the same ID
//   POST api/ProcessFileGroup body: { FileGroupID, MeterID } -> recorded and printed
//   GET  api/{table}, GET api/ProcessFileGroup  -> what is stored, for checks from outside
// Tables are held in memory, IDs are given per table from 1, and the where text may join
// "Column = number" and "Column = 'text'" (with '' inside quotes) by AND. Credentials are taken and not checked.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace openXDA.Server
{
    public class XDAServer : IDisposable
    {
        #region [ Members ]

        private const string Condition = @"(?<column>\w+)\s*=\s*(?<value>'(?:[^']|'')*'|-?\d+(?:\.\d+)?)";
        private static readonly Regex WherePattern = new Regex($@"^\s*{Condition}(?:\s+AND\s+{Condition})*\s*$", RegexOptions.IgnoreCase);

        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, List<JObject>> m_tables = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<JObject> m_processRequests = new List<JObject>();

        #endregion

        #region [ Constructors ]

        public XDAServer(string address)
        {
            m_listener.Prefixes.Add(address);
        }

        #endregion

        #region [ Methods ]

        public void Start()
        {
            m_listener.Start();
            Task.Run(Listen);
        }

        /// <summary>
        /// The stored records of a table, or the recorded process requests for "ProcessFileGroup".
        /// </summary>
        public List<JObject> Records(string table)
        {
            lock (m_tables)
                return new List<JObject>(Table(table));
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                using (HttpListenerResponse response = context.Response)
                {
                    response.KeepAlive = false;
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    string answer;

                    try
                    {
                        lock (m_tables)
                            answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/').Split('/'), body);
                    }
                    catch (Exception ex)
                    {
                        response.StatusCode = 400;
                        answer = ex.Message;
                    }

                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    response.OutputStream.Write(data, 0, data.Length);
                }
            }
        }

        private string Answer(string method, string[] path, string body)
        {
            if (path.Length < 2 || path[0] != "api")
                throw new InvalidOperationException($"No such request: {method} /{string.Join("/", path)}");

            List<JObject> table = Table(path[1]);

            if (method == "GET" && path.Length == 2)
                return new JArray(table).ToString();

            if (path[1] == "ProcessFileGroup" && path.Length == 2)
            {
                JObject request = JObject.Parse(body);
                table.Add(request);
                Console.WriteLine($"processing file group {request["FileGroupID"]} for meter {request["MeterID"]}");
                return "";
            }

            switch ($"{method} {(path.Length == 3 ? path[2] : "")}")
            {
                case "POST Where":
                    return new JArray(table.Where(Where(body))).ToString();

                case "POST Create":
                    JObject record = JObject.Parse(body);
                    record["ID"] = table.Count + 1;
                    table.Add(record);
                    return table.Count.ToString();

                case "PUT Update":
                    JObject update = JObject.Parse(body);
                    int index = table.FindIndex(stored => (int)stored["ID"] == (int)update["ID"]);

                    if (index < 0)
                        throw new InvalidOperationException($"No {path[1]} record with ID {update["ID"]}");

                    table[index] = update;
                    return "";

                default:
                    throw new InvalidOperationException($"No such request: {method} /{string.Join("/", path)}");
            }
        }

        private List<JObject> Table(string name)
        {
            if (name == "ProcessFileGroup")
                return m_processRequests;

            if (!m_tables.TryGetValue(name, out List<JObject> table))
                m_tables.Add(name, table = new List<JObject>());

            return table;
        }

        private static Func<JObject, bool> Where(string whereClause)
        {
            Match match = WherePattern.Match(whereClause);

            if (!match.Success)
                throw new FormatException($"Unsupported where text: {whereClause}");

            List<(string Column, string Value)> conditions = match.Groups["column"].Captures
                .Zip(match.Groups["value"].Captures, (column, value) => (column.Value, value.Value))
                .ToList();

            return record => conditions.All(condition => Matches(record.GetValue(condition.Column, StringComparison.OrdinalIgnoreCase), condition.Value));
        }

        private static bool Matches(JToken token, string value)
        {
            if (value.StartsWith("'"))
                return token?.Type == JTokenType.String && (string)token == value.Substring(1, value.Length - 2).Replace("''", "'");

            return (token?.Type == JTokenType.Integer || token?.Type == JTokenType.Float) && (decimal)token == decimal.Parse(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
