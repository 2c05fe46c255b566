// Stand-in for the maker's mail library: the mail server is a pickup folder where each mail lands
// as an .eml file.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Web;
using Bingo.Infrastructure.Template;

namespace Bingo.Infrastructure.Emails
{
    public class MailServer
    {
        public static readonly MailServer Instance = new MailServer();

        public BingoEmail CreateBingoEmail(string account)
        {
            return new BingoEmail() { From = new MailAddress(ConfigurationManager.AppSettings["MailAccount." + account]) };
        }
    }

    public class BingoEmail
    {
        public MailAddress From { get; set; }

        // Sends the site's App_Data/<templateName>.txt filled with the parameters: its first
        // line is the subject, the rest the HTML body.
        public void Send(MailAddress to, string templateName, Dictionary<string, string> parameters)
        {
            string root = HttpRuntime.AppDomainAppPath;
            string[] template = File.ReadAllText(Path.Combine(root, "App_Data", templateName + ".txt")).Split(new[] { '\n' }, 2);
            MailMessage mail = new MailMessage(From, to);
            mail.Subject = TemplateFiller.Fill(template[0].Trim(), parameters);
            mail.Body = TemplateFiller.Fill(template[1], parameters);
            mail.IsBodyHtml = true;
            SmtpClient client = new SmtpClient();
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            client.PickupDirectoryLocation = Path.Combine(root, ConfigurationManager.AppSettings["MailPickupDirectory"]);
            client.Send(mail);
        }
    }
}
