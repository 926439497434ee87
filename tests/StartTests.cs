/*
 * Runs the web host in memory through WebApplicationFactory and posts form-encoded requests to
 * /PDAService.asmx/{method}, the way a handheld scanner calls the service. Call builds the form,
 * asserts a success status and parses the XML reply, and Table turns a serialized DataTable
 * element back into a DataTable. The single test walks through login, user info, and a DataTable
 * round trip through CheckAbroadSureAll and AbroadSureAll. It ends with an unknown method
 * returning 404.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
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
        /// <summary>
        /// This is the namespace of each reply's root element, and the namespace given to every
        /// XmlSerializer that reads a reply.
        /// </summary>
        const string Ns = "http://tempuri.org/";

        static XElement Call(HttpClient client, string method, params string[] fields)
        {
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            // fields must hold name and value pairs, so Login's six strings become three form
            // fields. An odd count would throw IndexOutOfRangeException on the last fields[i + 1].
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            HttpResponseMessage response = client.PostAsync("/PDAService.asmx/" + method, new FormUrlEncodedContent(form)).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            // The body is passed as the assertion message, so a server-side error page appears in
            // the failure output.
            Assert.True(response.IsSuccessStatusCode, body);
            return XElement.Parse(body);
        }

        static DataTable Table(XElement element)
        {
            // The serializer is built with Ns as its default namespace so it matches the elements
            // the service writes.
            return (DataTable)new XmlSerializer(typeof(DataTable), Ns).Deserialize(element.CreateReader());
        }

        [Fact]
        public async Task ScannerCalls()
        {
            using WebApplicationFactory<com.garravik.Program> host = new WebApplicationFactory<com.garravik.Program>();
            HttpClient client = host.CreateClient();

            XElement login = Call(client, "Login", "userID", "start_u", "pwd", "start_p", "factoryId", "94");
            // A bool result arrives as a boolean element in the Ns namespace, with the text true
            // or false.
            Assert.Equal(XName.Get("boolean", Ns), login.Name);
            Assert.Equal("true", login.Value);
            Assert.Equal("false", Call(client, "Login", "userID", "start_u", "pwd", "wrong", "factoryId", "94").Value);

            DataTable user = Table(Call(client, "GetUserInfo", "userNo", "start_u"));
            Assert.Equal("Start User", user.Rows[0]["emp_name"]);

            // A DataTable parameter goes as WriteXml with its schema; the method hands it back in slot [4].
            DataTable cases = new DataTable("cases");
            foreach (string c in new[] { "箱号", "序号", "完成", "运单号", "发票号", "分运单号" })
                cases.Columns.Add(c);
            cases.Rows.Add("OTHER");
            StringWriter xml = new StringWriter();
            // WriteSchema puts the column definitions ahead of the rows, so a typed table can be
            // rebuilt from the single form field.
            cases.WriteXml(xml, XmlWriteMode.WriteSchema);
            // An object[] is read as a scanner's proxy reads it; the DataTable item comes as its XML nodes.
            XmlSerializer array = new XmlSerializer(typeof(object[]), Ns);
            XElement answer = Call(client, "CheckAbroadSureAll", "sureNo", "START-S1", "caseCount", "0", "isPartsCase", "false", "caseLists", xml.ToString());
            object[] items = (object[])array.Deserialize(answer.CreateReader());
            // items[..4] copies the first four slots into a new array, which is compared as boxed
            // bools.
            Assert.Equal(new object[] { true, false, false, true }, items[..4]);
            Assert.IsType<XmlNode[]>(items[4]);
            DataTable back = new DataTable();
            ((IXmlSerializable)back).ReadXml(answer.Elements().ElementAt(4).CreateReader());
            Assert.Equal("OTHER", back.Rows[0]["箱号"]);
            Assert.Null(items[5]); // never set
            Assert.Equal("START-C1", items[9]);
            items = (object[])array.Deserialize(Call(client, "AbroadSureAll", "sureNo", "START-S1", "userNo", "start_u", "caseCount", "2", "isPartsCase", "false", "caseLists", xml.ToString()).CreateReader());
            // AbroadSureAll fills slot [5], which CheckAbroadSureAll left null, with 3 for this
            // input.
            Assert.Equal(3, items[5]);

            // An unknown method name returns 404 and not a fault body. Call asserts success, so it
            // is not used here.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await client.PostAsync("/PDAService.asmx/Nope", null)).StatusCode);
        }
    }
}
