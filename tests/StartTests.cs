using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace PDAService.Tests
{
    // Calls methods through the start (Program.cs) as a scanner does: form fields in, XML out.
    [Collection("Database")]
    public class StartTests
    {
        const string Ns = "http://tempuri.org/";

        static XElement Call(HttpClient client, string method, params string[] fields)
        {
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            HttpResponseMessage response = client.PostAsync("/PDAService.asmx/" + method, new FormUrlEncodedContent(form)).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            return XElement.Parse(body);
        }

        static DataTable Table(XElement element)
        {
            return (DataTable)new XmlSerializer(typeof(DataTable), Ns).Deserialize(element.CreateReader());
        }

        [Fact]
        public async Task ScannerCalls()
        {
            using WebApplicationFactory<com.garravik.Program> host = new WebApplicationFactory<com.garravik.Program>();
            HttpClient client = host.CreateClient();

            XElement login = Call(client, "Login", "userID", "start_u", "pwd", "start_p", "factoryId", "94");
            Assert.Equal(XName.Get("boolean", Ns), login.Name);
            Assert.Equal("true", login.Value);
            Assert.Equal("false", Call(client, "Login", "userID", "start_u", "pwd", "wrong", "factoryId", "94").Value);

            DataTable user = Table(Call(client, "GetUserInfo", "userNo", "start_u"));
            Assert.Equal("Start User", user.Rows[0]["emp_name"]);

            // A DataTable parameter goes as WriteXml with its schema; the method hands it back in slot [4].
            DataTable cases = new DataTable("cases");
            cases.Columns.Add("箱号");
            cases.Rows.Add("OTHER");
            StringWriter xml = new StringWriter();
            cases.WriteXml(xml, XmlWriteMode.WriteSchema);
            XElement[] items = Call(client, "CheckAbroadSureAll", "sureNo", "START-S1", "caseCount", "0", "isPartsCase", "false", "caseLists", xml.ToString()).Elements().ToArray();
            Assert.Equal(10, items.Length);
            Assert.Equal(new[] { "true", "false", "false", "true" }, items.Take(4).Select(e => e.Value));
            Assert.Equal("OTHER", Table(items[4]).Rows[0]["箱号"]);
            Assert.Equal("", items[5].Value); // never set: nil
            Assert.Equal("START-C1", items[9].Value);

            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await client.PostAsync("/PDAService.asmx/Nope", null)).StatusCode);
        }
    }
}
