/*
 * Lets an administrator review one project proposal and approve or refuse it. The proposal id
 * arrives in the query string on first load and is kept in ViewState. The approve, refuse and
 * authenticate handlers reload the proposal from that id. Approval runs inside a transaction
 * scope: it blocks users who already have a running project, marks the proposal approved, issues a
 * creation code with an in-site message and an operation log entry, then emails the proposer.
 * Refusal does the same status, message, email and log steps, but without a transaction and
 * without a code. Once either decision is made, both decision buttons are disabled.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using QuasaLia.WAModel.Projects;
using QuasaLia.WAModel.Users;
using System.Text;
using QuasaLia.WAModel.Management;
using System.Transactions;
using QuasaLia.WACommon.Security;
using System.Configuration;
using Bingo.Infrastructure.Emails;
using Bingo.Infrastructure.Template;
using System.Collections.Generic;
using System.Net.Mail;
using QuasaLia.WAModel.Common;
using QuasaLia.WACommon.Log;

public partial class ProjectApplication_ProposalDetail : Page
{
    /// <summary>
    /// Data-access objects are created with each page instance, so every request gets its own set,
    /// which the handlers below share.
    /// </summary>
    private QuasaLia.WADAL.Projects.ProjectProposal proposalDAL = new QuasaLia.WADAL.Projects.ProjectProposal();
    private QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();
    private QuasaLia.WADAL.Projects.ProjectCreationCode pccDAL = new QuasaLia.WADAL.Projects.ProjectCreationCode();
    private QuasaLia.WADAL.Users.Message messageDAL = new QuasaLia.WADAL.Users.Message();
    private QuasaLia.WADAL.Management.Administrators adminDAL = new QuasaLia.WADAL.Management.Administrators();
    private QuasaLia.WADAL.Users.User userDAL = new QuasaLia.WADAL.Users.User();
    private QuasaLia.WADAL.Management.OperationalTransaction otDAL = new QuasaLia.WADAL.Management.OperationalTransaction();

    #region 属性
    /// <summary>
    /// Kept in ViewState so the id survives postbacks. It reads 0 when nothing was stored, for
    /// example when the query-string value was missing or not an integer.
    /// </summary>
    private int ProposalID
    {
        get
        {
            if (ViewState["ProposalID"] != null)
            {
                return int.Parse(ViewState["ProposalID"].ToString());
            }
            return 0;
        }
        set
        {
            ViewState["ProposalID"] = value;
        }
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the first request sets up the page. On postbacks the id comes back from ViewState
        // instead of the request.
        if (!IsPostBack)
        {
            if (Request.UrlReferrer != null)
            {
                ViewState["UrlReferrer"] = Request.UrlReferrer.ToString();
            }
            if (Request["ProposalID"] != null)
            {
                int id = 0;
                // A non-numeric id such as "abc" fails TryParse, which leaves ProposalID at 0 and
                // the detail control empty.
                if (int.TryParse(Request["ProposalID"], out id))
                {
                    ProposalID = id;
                    ShowProposal(id);
                }
            }
        }
    }

    protected void lbtnBack_Click(object sender, EventArgs e)
    {
        // Always returns to the fixed list page.
        Response.Redirect("ProjectApplicationList.aspx");
    }

    private void ShowProposal(int proposalId)
    {
        ProjectProposal pps = proposalDAL.GetModel(proposalId);
        User user = userDAL.GetModel((int)pps.UserID);
        // pd1 renders the proposal. The button states set below persist in ViewState, so a decided
        // proposal cannot be decided again from this page.
        pd1.Proposal = pps;
        //修改项目建议状态为已批准或拒绝时，
        //界面"创建项目批准码"不可用，
        if (pps.Status == ProposalStatus.Approved.ToString() ||
            pps.Status == ProposalStatus.Refused.ToString())
        {
            btnApproved.Enabled = false;
            btnRefused.Enabled = false;
        }
    }   

    //批准
    protected void btnApproved_Click(object sender, EventArgs e)
    {
        //需求中约定每个启发者同时只能运行一个项目,根据状态为运行中判断启发者是否有未完成项目        
        try
        {
            // Writes that enlist in the ambient transaction are committed only when Complete is
            // reached. The early return and any exception dispose the scope uncompleted, which
            // undoes the status change.
            using (TransactionScope scope = new TransactionScope())
            {
                ProjectProposal pp = proposalDAL.GetModel(ProposalID);
                DataTable dt = projectDAL.GetList("Status='" + ProjectStatus.Running.ToString() + "' AND UserID=" + pp.UserID).Tables[0];
                // Returning here skips Complete, so nothing in the scope commits and both buttons
                // stay enabled.
                if (dt.Rows.Count > 0)
                {
                    this.ClientScript.RegisterClientScriptBlock(typeof(Page), "runningProject", "<script>alert('该用户存在运行中的项目，暂不能创建新项目！');</script>");
                    return;
                }

                //1.修改提议状态为批准
                pp.Status = ProposalStatus.Approved.ToString();
                proposalDAL.Update(pp);

                //2.为提议生成项目创建码，给提议用户发送通过消息，为提议用户发送邮件
                Message message;
                // Looks for a creation code for this proposal that is unused and not yet expired.
                // DateTime.Now is embedded as text in the current culture's format.
                DataSet ds = pccDAL.GetList("ProposalID=" +
                    pp.ProposalID + " and ExpiredDate>='" +
                    DateTime.Now + "' and IsUsed=" + 0);
                if (ds.Tables[0].Rows.Count <= 0)
                {
                    MD5Encryptor md5 = new MD5Encryptor();
                    // A fresh GUID is hashed, and only the 10 characters starting at index 4 of
                    // the hash string are kept as the code.
                    string createCode = md5.MD5HashFromString(
                        Guid.NewGuid().ToString()).Substring(4, 10);

                    //创建码：为提议生成项目创建码
                    ProjectCreationCode pcc = new ProjectCreationCode()
                    {
                        CreateCode = createCode,
                        ExpiredDate = DateTime.Now.AddDays(int.Parse(ConfigurationManager.AppSettings["CreationCodeExpiredPeriod"])),
                        IsUsed = false,
                        UserID = (int)pp.UserID,
                        ProposalID = pp.ProposalID,
                        Editor = HttpContext.Current.User.Identity.Name
                    };

                    // The expiry is now plus the CreationCodeExpiredPeriod app setting in days. A
                    // missing or non-numeric setting throws before this insert and lands in the
                    // outer catch.
                    pccDAL.Add(pcc);


                    //消息：为提议者生成项目创建消息
                    message = new Message()
                    {
                        Content = GetCreationCodeMessageContent(pcc),
                        CreatedBy = HttpContext.Current.User.Identity.Name,
                        CreatedTime = DateTime.Now,
                        From = adminDAL.GetModel(HttpContext.Current.User.Identity.Name).ID,
                        MsgCategory = MessageCategory.Info.ToString(),
                        ProjectId = null,
                        ProposalId = this.ProposalID,
                        Status = MessageStatus.Unread.ToString(),
                        To = pp.UserID
                    };
                    // The message content is built from the new code, and the same text is reused
                    // below as the email body parameter.
                    messageDAL.Add(message);

                    //记录操作日志。
                    OperationalTransaction ot = new OperationalTransaction()
                    {
                        CreatedBy = HttpContext.Current.User.Identity.Name,
                        CreateTime = DateTime.Now,
                        LoginName = HttpContext.Current.User.Identity.Name,
                        OperationDescription = "审批提议，生成项目创建吗：" + pcc.CreateCode + ", 状态：通过。",
                        OperationResult = "通过",
                        OperationType = OperationType.Approve.ToString(),
                    };

                    otDAL.Add(ot);

                }
                else
                {
                   // An existing valid code aborts the approval. The throw skips Complete, so the
                   // status update above is rolled back and the user sees the generic error alert.
                   throw new ApplicationException( "存在未使用的创建码！");                   
                }


                //邮件：为提议者生成电邮，
                BingoEmail email = MailServer.Instance.CreateBingoEmail("no-reply");
                User userModel = userDAL.GetModel((int)pp.UserID);
                // No email is sent if the proposer record is missing, but the approval still
                // completes.
                if (userModel != null)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("adminName", "ixlenex");
                    parameters.Add("msgContent", message.Content);
                    parameters.Add("proposalId", pp.ProposalID.ToString());

                    try
                    {
                        // Send failures are only logged, so a mail problem never rolls back the
                        // approval.
                        email.Send(new MailAddress(userModel.Email, userModel.NickName), "ActionC", parameters);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteErrorLog(ex);
                    }
                }


                // Reached only after a new code was issued. The buttons are disabled after
                // committing, so a failed attempt leaves them usable for a retry.
                scope.Complete();

                btnApproved.Enabled = false;
                btnRefused.Enabled = false;
            }

        }
        catch (Exception ex)
        {
            // Logs the full exception text, while the user only gets a generic alert.
            QuasaLia.WACommon.Log.Logger.WriteErrorLog("批准建议并生成项目创建码出错，错误信息：" + ex);
            this.ClientScript.RegisterClientScriptBlock(typeof(Page), "error", "<script>alert('批准建议并生成项目创建码出错，请联系管理员。');</script>");
        }
    }

    /// <summary>
    /// Builds the HTML body used for both the message and the email. The nickname and editor name
    /// are HTML-encoded. The code and expiry date are inserted as they are, with the date in the
    /// server's default format.
    /// </summary>
    private string GetCreationCodeMessageContent(ProjectCreationCode pcc)
    {
        StringBuilder sb = new StringBuilder();
        // The user is loaded again from pcc.UserID rather than passed in.
        User user = userDAL.GetModel(pcc.UserID);

        sb.Append("<p >Hi " + HttpUtility.HtmlEncode(user.NickName) + ":</p>");
        sb.Append("<p>我们有些迫不及待的向看到这个项目的实施。感谢你与我们分享这个富有创新的有趣的项目。</p>");
        sb.Append("<p>你现在准备好开始英雄之旅了吗？如果您是第一次创建项目，可以在下面的链接中下载《创建微天使项目手册》。如果您还有问题，请随时联系我----您的专属责任编辑 " + HttpUtility.HtmlEncode(pcc.Editor) + "</p>");
        sb.Append("<br />");
        sb.Append("<div><a target='_blank' href='http://guide.example/project-manual/'>创建微天使项目手册</a></div>");
        sb.Append("<br />");
        sb.Append("<p >以下为您的项目创建码：</p>");
        sb.Append("<br />");
        sb.Append("<p>" + pcc.CreateCode + "</p>");
        sb.Append("<br />");
        sb.Append("<p>有效期至：" + pcc.ExpiredDate + "</p>");
        sb.Append("<br />");
        sb.Append("<p>再次感谢您，祝您好运！</p>");
        sb.Append("<br />");
        sb.Append("<p>此致，</p>");
        sb.Append("<br />");
        sb.Append("<p>" + HttpUtility.HtmlEncode(pcc.Editor) + "</p>");

        return sb.ToString();

    }

    //拒绝
    protected void btnRefused_Click(object sender, EventArgs e)
    {
        // Refusal has no transaction and no running-project check. Each write below stands on its
        // own, so a failure partway leaves the earlier writes in place.
        ProjectProposal pp = proposalDAL.GetModel(ProposalID);

        pp.Status = ProposalStatus.Refused.ToString();
        proposalDAL.Update(pp);
        btnApproved.Enabled = false;
        btnRefused.Enabled = false;
        //2.为提议用户发送拒绝通过邮件
        //消息
        Message message = new Message()
        {
            Content = "您的提议没有审批通过，原因是：" + this.txtRemark.Text,
            CreatedBy = HttpContext.Current.User.Identity.Name,
            CreatedTime = DateTime.Now,
            From = adminDAL.GetModel(HttpContext.Current.User.Identity.Name).ID,
            MsgCategory = MessageCategory.Info.ToString(),
            ProjectId = null,
            ProposalId = this.ProposalID,
            Status = MessageStatus.Unread.ToString(),
            To = pp.UserID
        };
        // The refusal reason is the raw text of txtRemark. An empty box yields a message that ends
        // right after the prefix.
        messageDAL.Add(message);

        //邮件
        BingoEmail email = MailServer.Instance.CreateBingoEmail("no-reply");
        User userModel = userDAL.GetModel((int)pp.UserID);
        if (userModel != null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("adminName", "ixlenex");
            parameters.Add("msgContent", message.Content);
            parameters.Add("proposalId", pp.ProposalID.ToString());

            try
            {
                // Same mail flow as approval but with the ActionB template. Errors are only
                // logged, and the log entry below is still written.
                email.Send(new MailAddress(userModel.Email, userModel.NickName), "ActionB", parameters);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(ex);
            }
        }

        // Refusals are also logged with OperationType.Approve. OperationResult is what tells the
        // two decisions apart.
        OperationalTransaction ot = new OperationalTransaction()
        {
            CreatedBy = HttpContext.Current.User.Identity.Name,
            CreateTime = DateTime.Now,
            LoginName = HttpContext.Current.User.Identity.Name,
            OperationDescription ="审批提议，状态：拒绝。",
            OperationResult = "拒绝",
            OperationType = OperationType.Approve.ToString(),
        };

        otDAL.Add(ot);

    }

    protected void btnAuthencate_Click(object sender, EventArgs e)
    {
        // UserID.Value throws if the proposal has no user id. Otherwise the user is loaded and the
        // page redirects to the authentication page with that user's id.
        User user = userDAL.GetModel(proposalDAL.GetModel(ProposalID).UserID.Value);
        Response.Redirect("AuthenticationUser.aspx?UserID=" + user.UserID);
    }
}
