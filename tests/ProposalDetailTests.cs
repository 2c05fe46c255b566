/*
 * Tests the proposal detail page end to end over HTTP. Each test seeds its own user and proposal
 * straight into MySQL. It then drives the page through form postbacks, using one signed-in client,
 * and checks the returned page, the database rows, the mail pickup folder and whether the error
 * log grew. The shared client signs in once, when the class is first used, and its handler keeps
 * the session cookie for every later request. Where rows from other tests could interfere, the
 * tests compare counts taken before and after instead of absolute totals.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

// Drives the page that run.sh serves as the signed-in editor.
public class ProposalDetailTests
{
    /// <summary>
    /// Resolves to the site's src folder relative to the test output directory, so the error log
    /// and mail folder can be read from disk.
    /// </summary>
    private static readonly string Src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));
    private static readonly string ErrorLog = Path.Combine(Src, "App_Data", "error.log");
    // As in src/Web.config, whose CreationCodeExpiredPeriod is 30.
    private const string Database = "Server=localhost;Database=quasalia;User ID=quasalia;Password=quasalia";
    /// <summary>
    /// If the sign-in assert fails here, the static initialiser throws and every test in the class
    /// fails with a type initialisation error.
    /// </summary>
    private static readonly HttpClient Editor = SignIn();
    /// <summary>
    /// Matches an Approve or Refuse button rendered disabled, and only when disabled comes right
    /// before the id attribute.
    /// </summary>
    private const string Disabled = "disabled=\"disabled\" id=\"btn(Approved|Refused)\"";

    [Fact]
    public void ViewEnablesButtonsOnlyWhileAwaitingReview()
    {
        var (proposal, user, _) = NewProposal();
        string page = Editor.GetStringAsync("ProposalDetail.aspx?ProposalID=" + proposal).Result;
        // A fresh proposal must show its ID, its user and the Submitted status in that order, with
        // both buttons enabled.
        Assert.Matches("<td>" + proposal + "</td>[\\s\\S]*<td>" + user + "</td>[\\s\\S]*<td>Submitted</td>", page);
        Assert.DoesNotMatch(Disabled, page);
        page = Editor.GetStringAsync("ProposalDetail.aspx?ProposalID=" + NewProposal("Refused").Proposal).Result;
        // A refused proposal renders both buttons disabled, which gives exactly two matches.
        Assert.Equal(2, Regex.Matches(page, Disabled).Count);
        // GetStringAsync throws on a non-success status, so a non-numeric ID must still return a
        // normal page, just without detail cells.
        page = Editor.GetStringAsync("ProposalDetail.aspx?ProposalID=abc").Result;
        Assert.DoesNotContain("<td>", page);
    }

    [Fact]
    public void ApproveIssuesCodeMessageLogAndMail()
    {
        var (proposal, user, email) = NewProposal();
        // Posting a button's name with its caption makes Web Forms raise that button's click.
        string page = PostBack(proposal, "btnApproved", "批准");
        Assert.Equal("Approved", Status(proposal));
        // The code must be unused, credited to the signed-in editor, and expire within two minutes
        // of 30 days from now, which matches the configured period.
        string code = (string)Scalar("SELECT CreateCode FROM ProjectCreationCode WHERE ProposalID=@p0 AND IsUsed=0 AND Editor='editor'"
            + " AND ABS(TIMESTAMPDIFF(MINUTE, ExpiredDate, NOW() + INTERVAL 30 DAY)) < 2", proposal);
        Assert.Equal(10, code.Length);
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM ProjectCreationCode WHERE ProposalID=@p0", proposal));
        // The message sender must be the editor's administrator ID, and exactly one unread message
        // containing the code must reach the proposer.
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Message m JOIN Administrators a ON a.ID=m.`From` AND a.LoginName='editor'"
            + " WHERE ProposalId=@p0 AND `To`=@p1 AND Status='Unread' AND Content LIKE @p2", proposal, user, "%" + code + "%"));
        Assert.Equal("通过", Scalar("SELECT OperationResult FROM OperationalTransaction WHERE OperationDescription LIKE @p0", "%" + code + "%"));
        Assert.Matches("已通过[\\s\\S]*" + code, Assert.Single(Mails(email)));
        // The postback's own answer already shows both buttons disabled.
        Assert.Equal(2, Regex.Matches(page, Disabled).Count);
    }

    [Fact]
    public void RefuseWithReasonMessagesLogsAndMails()
    {
        var (proposal, user, email) = NewProposal();
        // Counted before the postback, because refusal rows from earlier tests stay in the table.
        object refusals = Scalar("SELECT COUNT(*) FROM OperationalTransaction WHERE OperationResult='拒绝'");
        // txtRemark carries the reason, which must appear verbatim after the fixed prefix in both
        // the message and the mail.
        string page = PostBack(proposal, "txtRemark", "预算不清", "btnRefused", "拒绝");
        Assert.Equal("Refused", Status(proposal));
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Message WHERE ProposalId=@p0 AND `To`=@p1 AND Content=@p2",
            proposal, user, "您的提议没有审批通过，原因是：预算不清"));
        Assert.Equal((long)refusals + 1, Scalar("SELECT COUNT(*) FROM OperationalTransaction WHERE OperationResult='拒绝'"));
        Assert.Matches("未通过[\\s\\S]*预算不清", Assert.Single(Mails(email)));
        Assert.Equal(2, Regex.Matches(page, Disabled).Count);
    }

    [Fact]
    public void AuthenticateAndBackRedirect()
    {
        var (proposal, user, _) = NewProposal();
        // Redirects are not followed, so the Location header is matched in the serialized
        // response; the newline stops a longer user ID from matching.
        Assert.Contains("Location: /AuthenticationUser.aspx?UserID=" + user + "\n", PostBack(proposal, "btnAuthencate", "x"));
        // Posting __EVENTTARGET raises the link button's postback event, as its client script
        // would.
        Assert.Contains("Location: /ProjectApplicationList.aspx\n", PostBack(proposal, "__EVENTTARGET", "lbtnBack"));
    }

    [Fact]
    public void ApproveIsBlockedWhileTheProposerRunsAProject()
    {
        var (proposal, user, email) = NewProposal();
        // A running project for the proposer must block approval before anything is written.
        Scalar("INSERT INTO Project (UserID, Status) VALUES (@p0, 'Running')", user);
        object logs = Scalar("SELECT COUNT(*) FROM OperationalTransaction");
        Assert.Contains("该用户存在运行中的项目，暂不能创建新项目！", PostBack(proposal, "btnApproved", "批准"));
        Assert.Equal("Submitted", Status(proposal));
        // Adds the proposal's code rows and message rows in one query, and both must be zero.
        Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM ProjectCreationCode WHERE ProposalID=@p0) + (SELECT COUNT(*) FROM Message WHERE ProposalId=@p0)", proposal));
        Assert.Equal(logs, Scalar("SELECT COUNT(*) FROM OperationalTransaction"));
        Assert.Empty(Mails(email));
    }

    [Fact]
    public void OnlyALiveCodeBlocksApprovalAndRollsItBack()
    {
        string codes = "INSERT INTO ProjectCreationCode (CreateCode, ExpiredDate, IsUsed, UserID, ProposalID, Editor) VALUES ";
        var (proposal, user, _) = NewProposal();
        // An unused, unexpired code makes approval fail. The failure goes to error.log, and the
        // status, message and operation log are all left as they were.
        Scalar(codes + "('live', NOW() + INTERVAL 1 DAY, 0, @p0, @p1, 'editor')", user, proposal);
        object logs = Scalar("SELECT COUNT(*) FROM OperationalTransaction");
        long errors = ErrorLogLength();
        Assert.Contains("批准建议并生成项目创建码出错", PostBack(proposal, "btnApproved", "批准"));
        Assert.Equal("Submitted", Status(proposal));
        Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Message WHERE ProposalId=@p0", proposal));
        Assert.Equal(logs, Scalar("SELECT COUNT(*) FROM OperationalTransaction"));
        Assert.True(ErrorLogLength() > errors);

        (proposal, user, _) = NewProposal();
        // Expired or already used codes do not block approval.
        Scalar(codes + "('expired', NOW() - INTERVAL 1 DAY, 0, @p0, @p1, 'editor'), ('used', NOW() + INTERVAL 1 DAY, 1, @p0, @p1, 'editor')", user, proposal);
        PostBack(proposal, "btnApproved", "批准");
        Assert.Equal("Approved", Status(proposal));
    }

    [Fact]
    public void AMailThatCannotBeSentIsOnlyLogged()
    {
        // An empty address means no mail can be built. The approval must still finish, and only
        // the error log shows the failure.
        int proposal = NewProposal("Submitted", "").Proposal;
        long errors = ErrorLogLength();
        PostBack(proposal, "btnApproved", "批准");
        Assert.Equal("Approved", Status(proposal));
        Assert.True(ErrorLogLength() > errors);
    }

    private static HttpClient SignIn()
    {
        // Redirects are off so that the login's 302 and the later Location headers stay visible.
        HttpClient client = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8089/") };
        Assert.Contains("302", PostBack(client, "Login.aspx", "txtName", "editor", "txtPassword", "editor", "btnLogin", "登录"));
        return client;
    }

    // GETs the page, posts its hidden fields back with the given fields, returns the whole answer.
    private static string PostBack(HttpClient client, string url, params string[] fields)
    {
        // Collects each hidden input, such as view state, with its HTML-decoded value. The pattern
        // needs the attributes in the order type, name, id, value, and ToDictionary throws on a
        // repeated name.
        var form = Regex.Matches(client.GetStringAsync(url).Result, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // fields alternates names and values; a pair overrides any hidden field of the same name,
        // as __EVENTTARGET does.
        for (int i = 0; i < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }
        HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
        // The status line and headers come first, so callers can check redirects, and the body
        // follows after a newline.
        return response + "\n" + response.Content.ReadAsStringAsync().Result;
    }

    private static string PostBack(int proposal, params string[] fields)
    {
        return PostBack(Editor, "ProposalDetail.aspx?ProposalID=" + proposal, fields);
    }

    /// <summary>
    /// Opens a fresh connection per call and returns the first column of the first row, or null
    /// when no row comes back; inserts use it too.
    /// </summary>
    private static object Scalar(string sql, params object[] values)
    {
        using (MySqlConnection connection = new MySqlConnection(Database))
        using (MySqlCommand command = new MySqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            connection.Open();
            return command.ExecuteScalar();
        }
    }

    private static object Status(int proposal)
    {
        return Scalar("SELECT Status FROM ProjectProposal WHERE ProposalID=@p0", proposal);
    }

    private static (int Proposal, int User, string Email) NewProposal(string status = "Submitted", string email = null)
    {
        // A random address keeps each test's mails apart in the shared pickup folder; an empty
        // string passed in stays empty.
        email = email ?? Guid.NewGuid() + "@test.example";
        // Both statements run in one command on one connection, so LAST_INSERT_ID returns the row
        // just inserted, and ExecuteScalar returns it.
        int user = Convert.ToInt32(Scalar("INSERT INTO `User` (NickName, Email) VALUES ('x', @p0); SELECT LAST_INSERT_ID()", email));
        return (Convert.ToInt32(Scalar("INSERT INTO ProjectProposal (UserID, Status) VALUES (@p0, @p1); SELECT LAST_INSERT_ID()", user, status)), user, email);
    }

    // The mails to the email in the pickup folder, their base64 bodies decoded.
    private static string[] Mails(string email)
    {
        // Keeps the .eml files whose headers name the address in angle brackets. It decodes
        // everything after the first blank line as one base64 body.
        return Directory.GetFiles(Path.Combine(Src, "App_Data", "Mail"), "*.eml").Select(File.ReadAllText)
            .Where(mail => mail.Contains("<" + email + ">"))
            .Select(mail => Encoding.UTF8.GetString(Convert.FromBase64String(mail.Split("\r\n\r\n", 2)[1]))).ToArray();
    }

    private static long ErrorLogLength()
    {
        // Returns zero while the log does not exist yet, so the growth checks also work on a fresh
        // site.
        return File.Exists(ErrorLog) ? new FileInfo(ErrorLog).Length : 0;
    }

}
