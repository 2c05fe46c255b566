/*
 * Data carriers for the management data layer: an administrator's ID, and one operation log row
 * whose six fields fill the insert's six columns.
 */
using System;

namespace QuasaLia.WAModel.Management
{
    public class Administrators
    {
        public int ID { get; set; }
    }

    public class OperationalTransaction
    {
        public string CreatedBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string LoginName { get; set; }
        public string OperationDescription { get; set; }
        public string OperationResult { get; set; }
        public string OperationType { get; set; }
    }
}
