using System.Configuration;
using System.Data;
using MySqlConnector;

namespace QuasaLia.WADAL
{
    public static class DbHelper
    {
        // Runs the SQL with the values as @p0, @p1, ... on a connection of its own, which joins
        // the ambient TransactionScope.
        public static DataSet Query(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            {
                MySqlCommand command = new MySqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                DataSet ds = new DataSet();
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }
    }
}
