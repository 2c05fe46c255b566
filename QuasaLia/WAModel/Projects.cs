/*
 * Data carriers for proposals and creation codes. A proposal's UserID is nullable because GetModel
 * maps a NULL column to null, while a code's user and proposal are always set.
 */
using System;

namespace QuasaLia.WAModel.Projects
{
    public class ProjectProposal
    {
        public int ProposalID { get; set; }
        public int? UserID { get; set; }
        public string Status { get; set; }
    }

    public class ProjectCreationCode
    {
        public string CreateCode { get; set; }
        public DateTime ExpiredDate { get; set; }
        public bool IsUsed { get; set; }
        public int UserID { get; set; }
        public int ProposalID { get; set; }
        public string Editor { get; set; }
    }
}
