/*
 * Serves PDAService over HTTP with minimal ASP.NET Core. Call resolves the route's name to a
 * public instance method declared on PDAService and builds its arguments from the form fields of
 * the same names. It then invokes the method on a new PDAService for that request and buffers the
 * result as XML from Write before sending it. A failure in binding, in the method or in
 * serialization becomes a 500 carrying only the exception message, and an unknown name gives an
 * empty 404.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace com.garravik
{
    // The start: serves every public method of PDAService at POST /PDAService.asmx/{MethodName},
    // as ASMX's HTTP POST protocol does (form fields in, XML in namespace http://tempuri.org/ out).
    public class Program
    {
        const string Ns = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            app.MapPost("/PDAService.asmx/{name}", Call);
            // The urls setting replaces the loopback default; WebApplication also reads it from
            // --urls on the command line.
            app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:5000");
        }

        static async Task Call(HttpContext context)
        {
            // DeclaredOnly keeps inherited methods such as ToString out of reach. Names match
            // case-sensitively, and an overloaded name makes GetMethod throw
            // AmbiguousMatchException here, outside the try below.
            MethodInfo method = typeof(PDAService).GetMethod((string)context.Request.RouteValues["name"], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (method == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            // A body that is not form-encoded yields no fields, so each parameter then needs a
            // default.
            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
            byte[] body;
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                // Each parameter binds from the form field with its name. An absent field takes
                // the declared default or throws "Missing parameter: x", and List<string> gets one
                // item per repeated field. Any other type goes through Convert.ChangeType with the
                // invariant culture, which sees repeated fields joined as "1,2"; a parse failure
                // there becomes a 500.
                for (int i = 0; i < parameters.Length; i++)
                {
                    StringValues field = form[parameters[i].Name];
                    Type type = parameters[i].ParameterType;
                    if (field.Count == 0)
                        values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : throw new ArgumentException("Missing parameter: " + parameters[i].Name);
                    else if (type == typeof(List<string>))
                        values[i] = new List<string>(field.ToArray());
                    else if (type == typeof(DataTable))
                    {
                        // DataTable.ReadXml cannot infer a schema, so the field must hold XML that
                        // carries one, as WriteXml with XmlWriteMode.WriteSchema produces.
                        DataTable table = new DataTable();
                        table.ReadXml(new StringReader(field.ToString()));
                        values[i] = table;
                    }
                    else
                        values[i] = Convert.ChangeType(field.ToString(), type, CultureInfo.InvariantCulture);
                }
                object result = method.Invoke(new PDAService(), values);
                // A void method answers 200 with an empty body.
                if (method.ReturnType == typeof(void))
                    return;
                MemoryStream stream = new MemoryStream();
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    Write(writer, result, method.ReturnType);
                // Disposing the writer at the end of the using has flushed it. Because the
                // response is buffered, a serialization error reaches the catch before any byte is
                // sent, so the status can still become 500.
                body = stream.ToArray();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync(e.Message);
                return;
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.Body.WriteAsync(body);
        }

        // An object[] is written item by item as ASMX does: each item an anyType element with its
        // xsi:type (or xsi:nil). XmlSerializer cannot write a DataTable as an object, so a DataTable
        // item is an anyType element holding the table's own XML (schema and diffgram).
        static void Write(XmlWriter writer, object value, Type type)
        {
            // Only a value declared as object[] takes this path. The xsi and xsd prefixes are
            // declared once on the root and serve the items' xsi:type attributes.
            if (value is object[] items && type == typeof(object[]))
            {
                writer.WriteStartElement("ArrayOfAnyType", Ns);
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                foreach (object item in items)
                    Write(writer, item, typeof(object));
                writer.WriteEndElement();
                return;
            }
            // WriteXml refuses a DataTable with no name, so an unnamed one, such as the new
            // DataTable that GetDataTable fills, is named Table. This renames the caller's own
            // table.
            if (value is DataTable table && table.TableName == "")
                table.TableName = "Table";
            if (value is DataTable && type == typeof(object))
            {
                writer.WriteStartElement("anyType", Ns);
                ((IXmlSerializable)value).WriteXml(writer);
                writer.WriteEndElement();
                return;
            }
            new XmlSerializer(type, Ns).Serialize(writer, value);
        }
    }
}
