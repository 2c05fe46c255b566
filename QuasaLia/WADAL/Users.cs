/*
 * Reads users by ID and inserts messages. From and To are backquoted in the insert so that MySQL
 * reads them as column names.
 */
using System.Data;

namespace QuasaLia.WADAL.Users
{
    public class User
    {
        public QuasaLia.WAModel.Users.User GetModel(int UserID)
        {
            DataTable dt = DbHelper.Query("SELECT UserID, NickName, Email FROM `User` WHERE UserID=@p0", UserID).Tables[0];
            // An unknown ID yields null instead of an exception, so callers must check the result.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return new QuasaLia.WAModel.Users.User()
            {
                UserID = (int)dt.Rows[0]["UserID"],
                NickName = dt.Rows[0]["NickName"].ToString(),
                Email = dt.Rows[0]["Email"].ToString()
            };
        }
    }

    public class Message
    {
        public void Add(QuasaLia.WAModel.Users.Message model)
        {
            // The nine values bind to @p0 through @p8 in the same order as the column list.
            DbHelper.Query("INSERT INTO Message (Content, CreatedBy, CreatedTime, `From`, MsgCategory, ProjectId, ProposalId, Status, `To`) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                model.Content, model.CreatedBy, model.CreatedTime, model.From, model.MsgCategory, model.ProjectId, model.ProposalId, model.Status, model.To);
        }
    }
}
