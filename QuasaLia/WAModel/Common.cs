/*
 * Named states for proposals, projects, messages and operations; the models keep such states as
 * strings.
 */
namespace QuasaLia.WAModel.Common
{
    public enum ProposalStatus { Approved, Refused }

    public enum ProjectStatus { Running }

    public enum MessageCategory { Info }

    public enum MessageStatus { Unread }

    public enum OperationType { Approve }
}
