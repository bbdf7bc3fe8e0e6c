/*
 * Shared fixture for the provider tests, plus the SMTP listener they read mail from. The static
 * constructor captures the SMTP port and the current configuration system before any instance is
 * built. The instance constructor then restores that configuration, clears the forms data folder,
 * writes a settings file naming the notification sender and starts the listener. NewForm stores a
 * form, Submit replays a page post through RecordService so that workflows and data sources run as
 * on a real submission, and AddWorkflow attaches a workflow to a stored form. Tests check outcomes
 * through Db queries and Smtp.For.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.UI.WebControls;
using Umbraco.Core;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers.FieldTypes;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

/// <summary>The stand-in host on a temp database, an empty forms data folder, the host's notification address
/// and a loopback SMTP listener on the port the test configuration names.</summary>
public class ProvidersFixture : HostFixture
{
    /// <summary>
    /// Written into umbracoSettings.config as the notification email; the tests expect it as the
    /// envelope sender of mail sent by workflows and record actions.
    /// </summary>
    public const string Sender = "site@example.test";
    public readonly SmtpListener Smtp;

    /// <summary>
    /// Read by reflection; when the field is absent, TestConfig stays null and the constructor
    /// skips the restore.
    /// </summary>
    private static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
    private static readonly object TestConfig;
    private static readonly int SmtpPort;

    /// <summary>Runs before the host starts: keeps the test's application configuration (its loopback SMTP port).</summary>
    static ProvidersFixture()
    {
        // Taken from the test's own configuration while it is still the active one; the listener
        // binds to this port, so only one fixture instance can listen at a time.
        SmtpPort = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port;
        TestConfig = ConfigSystem != null ? ConfigSystem.GetValue(null) : null;
    }

    public ProvidersFixture()
    {
        // Under Mono, starting the stand-in host touches HttpRuntime, which swaps in the web configuration system;
        // outside a site that reads no application file, so SmtpClient would find no host. Put the test's back.
        if (TestConfig != null) ConfigSystem.SetValue(null, TestConfig);
        // Forms stored by an earlier run would otherwise still be found in the data folder.
        var data = IOHelper.MapPath("~/App_Data/UmbracoForms");
        if (Directory.Exists(data)) Directory.Delete(data, true);
        Directory.CreateDirectory(IOHelper.MapPath("~/config"));
        // This file supplies the notification address that outgoing mail uses as its sender.
        File.WriteAllText(IOHelper.MapPath("~/config/umbracoSettings.config"),
            "<settings><content><notifications><email>" + Sender + "</email></notifications></content></settings>");
        Smtp = new SmtpListener(SmtpPort);
    }

    /// <summary>A stored one-page form with text fields of the given captions.</summary>
    public Form NewForm(bool manualApproval, params string[] captions)
    {
        // The name carries a new Guid, so forms from different tests never collide on name in the
        // shared storage.
        var form = Form.Create();
        form.Name = "Contact " + Guid.NewGuid();
        form.ManualApproval = manualApproval;
        var page = Page.CreatePage();
        var fieldset = FieldSet.Create();
        foreach (var caption in captions)
        {
            var field = Field.Create();
            field.Caption = caption;
            // Every field is a Textfield because Submit casts each field's editor to a TextBox.
            field.FieldTypeId = new Textfield().Id;
            fieldset.Fields.Add(field);
        }
        page.FieldSets.Add(fieldset);
        form.Pages.Add(page);
        // Returns the form as InsertForm gives it back, which is the instance later calls pass by
        // id.
        using (var storage = new FormStorage()) return storage.InsertForm(form, false);
    }

    /// <summary>Fills the stored form's text boxes in and submits it as the WebForms page does.</summary>
    public static Record Submit(Form form, params string[] values)
    {
        // Reloads the form by id so that mappings and workflows stored after NewForm are in
        // effect.
        var service = new RecordService(new FormStorage().GetForm(form.Id), false);
        service.Open(false);
        // Values go to the first fieldset of the current page by position; fewer values leave the
        // later fields empty.
        var fields = service.CurrentPage.FieldSets[0].Fields;
        for (var i = 0; i < values.Length; i++)
        {
            // Each field is marked as rendered before its box is filled, as it would be after the
            // page has been drawn.
            fields[i].FieldType.Rendered = true;
            ((TextBox)fields[i].FieldType.Editor).Text = values[i];
        }
        // The tests rely on this call to finish the submission; workflows and data sources have
        // run by the time Submit returns.
        service.NextPage();
        return service.Record;
    }

    public static Workflow AddWorkflow(Form form, Guid type, FormState state, Dictionary<string, string> settings)
    {
        using (var storage = new WorkflowStorage())
        {
            // The name gets a fresh Guid; the workflow runs when a record reaches the given state.
            var w = new Workflow { Name = "wf " + Guid.NewGuid(), Form = form.Id, ExecutesOn = state, WorkflowTypeId = type };
            foreach (var s in settings) w.Settings[s.Key] = s.Value;
            // Inserted against a freshly loaded copy of the form rather than the caller's
            // instance.
            return storage.InsertWorkflow(new FormStorage().GetForm(form.Id), w);
        }
    }

    /// <summary>
    /// The host's current database, shared by every test in the collection.
    /// </summary>
    public static Umbraco.Core.Persistence.Database Db { get { return ApplicationContext.Current.DatabaseContext.Database; } }
}

/// <summary>
/// Puts every test class marked "providers" on one ProvidersFixture instance, and so on one
/// database, one SMTP port and one data folder.
/// </summary>
[CollectionDefinition("providers")]
public class ProvidersCollection : ICollectionFixture<ProvidersFixture> { }

/// <summary>A loopback SMTP server of the tests: keeps each received message (envelope + decoded text).</summary>
public class SmtpListener
{
    /// <summary>
    /// One received mail: the envelope sender, the envelope recipients and the data after Decode.
    /// </summary>
    public class Message
    {
        public string From;
        public List<string> To = new List<string>();
        public string Data;
        /// <summary>
        /// Takes the first line that starts with "Subject: "; with no such line the result is "".
        /// </summary>
        public string Subject { get { return Regex.Match(Data, @"^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim(); } }
    }

    /// <summary>
    /// Written by the listener thread and read by For, so both sides take a lock on it.
    /// </summary>
    private readonly List<Message> _messages = new List<Message>();

    public SmtpListener(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        // A background thread, so it does not keep the test process alive; clients are served one
        // at a time.
        new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
    }

    /// <summary>The message sent to the address, waiting a little for it; null when none came.</summary>
    public Message For(string to)
    {
        // Polls 50 times at 100 ms, so it waits about five seconds before returning null.
        for (var i = 0; i < 50; i++)
        {
            lock (_messages)
            {
                // Matches on envelope recipients; the tests use a fresh Guid address per mail, so
                // the first match is the one wanted.
                var m = _messages.FirstOrDefault(x => x.To.Contains(to));
                if (m != null) return m;
            }
            Thread.Sleep(100);
        }
        return null;
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        using (var reader = new StreamReader(stream, Encoding.ASCII))
        using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
        {
            var message = new Message();
            // A minimal SMTP dialogue: greet, then answer each command until QUIT or until the
            // client closes the connection.
            writer.WriteLine("220 localhost");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Commands match case-insensitively, while addresses are cut from the original
                // line.
                var command = line.ToUpperInvariant();
                // MAIL FROM and RCPT TO fill the envelope; any command that is not recognised is
                // acknowledged with 250 OK.
                if (command.StartsWith("EHLO") || command.StartsWith("HELO")) writer.WriteLine("250 localhost");
                else if (command.StartsWith("MAIL FROM:")) { message.From = Address(line); writer.WriteLine("250 OK"); }
                else if (command.StartsWith("RCPT TO:")) { message.To.Add(Address(line)); writer.WriteLine("250 OK"); }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 go on");
                    // Collects lines up to the lone "." and undoes dot-stuffing, so a sent "..x"
                    // is kept as ".x"; lines are joined with CRLF.
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".") data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    message.Data = Decode(data.ToString());
                    lock (_messages) _messages.Add(message);
                    // A new Message starts after each DATA, so a second mail on the same
                    // connection is kept separate.
                    message = new Message();
                    writer.WriteLine("250 OK");
                }
                else if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                else writer.WriteLine("250 OK");
            }
        }
    }

    /// <summary>
    /// From "RCPT TO:&lt;a@b&gt;" it takes what follows the first colon and strips the angle
    /// brackets, giving "a@b".
    /// </summary>
    private static string Address(string line) { return line.Substring(line.IndexOf(':') + 1).Trim().Trim('<', '>'); }

    /// <summary>Headers as sent, the body decoded from base64 or quoted-printable.</summary>
    private static string Decode(string data)
    {
        // Headers end at the first empty line, and the body follows its four characters.
        var split = data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        var headers = data.Substring(0, split);
        var body = data.Substring(split + 4);
        // A base64 body loses its line breaks before decoding, and a quoted-printable body loses
        // its soft breaks ("=" at a line end); both are read as UTF-8.
        if (Regex.IsMatch(headers, "Content-Transfer-Encoding: base64", RegexOptions.IgnoreCase))
            body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\r\n", "")));
        else if (Regex.IsMatch(headers, "Content-Transfer-Encoding: quoted-printable", RegexOptions.IgnoreCase))
            body = Encoding.UTF8.GetString(QuotedPrintable(body.Replace("=\r\n", "")));
        return headers + "\r\n\r\n" + body;
    }

    private static byte[] QuotedPrintable(string text)
    {
        var bytes = new List<byte>();
        for (var i = 0; i < text.Length; i++)
        {
            // "=3D" becomes the single byte 0x3D; any other character is added as its UTF-8 bytes.
            if (text[i] == '=' && i + 2 < text.Length) { bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16)); i += 2; }
            else bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
        }
        return bytes.ToArray();
    }
}
