/*
 * Stand-in for the setup-assistant web app, in the AccountService stand-in: a plain page at the
 * address its config set names (SetupAssistant/setupassistant). Its script reads the setup
 * wizard's context through the client's script object (window.external.CallMethod, see
 * ObreVel.Pages.SetupWizardExternals) and on submit reports the form's fields back through it:
 * UpdateIxdarel with the device's settings, or AuthorizationComplete in the Authorization mode,
 * then CloseDialog. The config set also names this service for the clip service
 * (MyClips/base_url) and the shortcut channels (TVServices/shortcut_channels).
 */
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SelleVan.Stubs
{
    public partial class AccountService
    {
        private const string SETUP_ASSISTANT_PATH = "/setupassistant";

        private const string SETUP_ASSISTANT_PAGE = @"<!DOCTYPE html>
<html>
<head>
<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">
<title>Setup assistant</title>
<script type=""text/javascript"">
var context = [""Mode"", ""SessionId"", ""IpAddress"", ""PortNumber""];
var reported = [""ixdarelId"", ""finderId"", ""name"", ""countryId"", ""username"", ""password""];
function field(id) { return document.getElementById(id); }
function bridge(name, args) { return window.external.CallMethod(name, args); }
function load() {
    for (var i = 0; i < context.length; i++) {
        field(context[i]).value = bridge(context[i], """");
    }
    field(""finderId"").value = bridge(""FinderId"", """");
    field(""password"").value = bridge(""Password"", """");
}
function done() {
    if (field(""Mode"").value == ""Authorization"") {
        bridge(""AuthorizationComplete"", """");
    } else {
        var args = [];
        for (var i = 0; i < reported.length; i++) {
            args.push(reported[i] + ""\t"" + field(reported[i]).value);
        }
        bridge(""UpdateIxdarel"", args.join(""\n""));
    }
    bridge(""CloseDialog"", """");
    return false;
}
</script>
</head>
<body onload=""load()"">
<form onsubmit=""return done()"">
<p>Mode <input id=""Mode"" readonly> Session <input id=""SessionId"" readonly>
Address <input id=""IpAddress"" readonly> Port <input id=""PortNumber"" readonly></p>
<p>Record id <input id=""ixdarelId""> Finder id <input id=""finderId""> Name <input id=""name""></p>
<p>Country <input id=""countryId""> User <input id=""username"" value=""admin""> Password <input id=""password"" type=""password""></p>
<p><input type=""submit"" value=""Done""></p>
</form>
</body>
</html>
";

        /// <summary>
        /// Answers a GET of the page; false for any other call.
        /// </summary>
        private bool AnswerSetupAssistant(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != SETUP_ASSISTANT_PATH || context.Request.HttpMethod != "GET")
            {
                return false;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(SETUP_ASSISTANT_PAGE);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return true;
        }

        /// <summary>
        /// Adds to the config set the applications that name this service for the setup
        /// assistant, the clips and the shortcut channels.
        /// </summary>
        private XElement AddClientAddresses(XElement configSet)
        {
            configSet.Add(new XElement("application", new XAttribute("name", "SetupAssistant"), new XElement("setupassistant", _baseUrl + SETUP_ASSISTANT_PATH)),
                new XElement("application", new XAttribute("name", "MyClips"), new XElement("base_url", _baseUrl)),
                new XElement("application", new XAttribute("name", "TVServices"), new XElement("shortcut_channels", _baseUrl + SHORTCUT_CHANNELS)));
            return configSet;
        }
    }
}
