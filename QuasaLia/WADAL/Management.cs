/*
 * Reads administrator IDs by login name and inserts operation log rows, both through
 * DbHelper.Query with values bound in order as @p0 onward.
 */
using System.Data;

namespace QuasaLia.WADAL.Management
{
    public class Administrators
    {
        public QuasaLia.WAModel.Management.Administrators GetModel(string LoginName)
        {
            DataTable dt = DbHelper.Query("SELECT ID FROM Administrators WHERE LoginName=@p0", LoginName).Tables[0];
            // Expects a row for the login name: with none, Rows[0] throws, and with several, only
            // the first ID is used.
            return new QuasaLia.WAModel.Management.Administrators() { ID = (int)dt.Rows[0]["ID"] };
        }
    }

    public class OperationalTransaction
    {
        public void Add(QuasaLia.WAModel.Management.OperationalTransaction model)
        {
            DbHelper.Query("INSERT INTO OperationalTransaction (CreatedBy, CreateTime, LoginName, OperationDescription, OperationResult, OperationType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                model.CreatedBy, model.CreateTime, model.LoginName, model.OperationDescription, model.OperationResult, model.OperationType);
        }
    }
}
