/*
 * Reads and writes proposals, projects and creation codes through DbHelper.Query. A proposal is
 * read by ID and only its status is written back. Projects and codes are listed by a condition the
 * caller supplies, and codes are inserted one row at a time.
 */
using System.Data;

namespace QuasaLia.WADAL.Projects
{
    public class ProjectProposal
    {
        public QuasaLia.WAModel.Projects.ProjectProposal GetModel(int ProposalID)
        {
            // With no matching proposal, Rows[0] throws; this method never returns null.
            DataTable dt = DbHelper.Query("SELECT ProposalID, UserID, Status FROM ProjectProposal WHERE ProposalID=@p0", ProposalID).Tables[0];
            return new QuasaLia.WAModel.Projects.ProjectProposal()
            {
                ProposalID = (int)dt.Rows[0]["ProposalID"],
                UserID = dt.Rows[0]["UserID"] as int?,
                Status = dt.Rows[0]["Status"].ToString()
            };
        }

        public void Update(QuasaLia.WAModel.Projects.ProjectProposal model)
        {
            DbHelper.Query("UPDATE ProjectProposal SET Status=@p0 WHERE ProposalID=@p1",
                model.Status, model.ProposalID);
        }
    }

    public class Project
    {
        public DataSet GetList(string strWhere)
        {
            // strWhere follows WHERE verbatim, so it must be a whole condition, such as UserID=5.
            return DbHelper.Query("SELECT * FROM Project WHERE " + strWhere);
        }
    }

    public class ProjectCreationCode
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.Query("SELECT * FROM ProjectCreationCode WHERE " + strWhere);
        }

        public void Add(QuasaLia.WAModel.Projects.ProjectCreationCode model)
        {
            DbHelper.Query("INSERT INTO ProjectCreationCode (CreateCode, ExpiredDate, IsUsed, UserID, ProposalID, Editor) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                model.CreateCode, model.ExpiredDate, model.IsUsed, model.UserID, model.ProposalID, model.Editor);
        }
    }
}
