using System.Configuration;
using MySqlConnector;

namespace TalveLia.SMS.DBFactory
{
    /// <summary>
    /// MariaDB数据库访问。连接串取自App.config的connectionStrings（SMSDB）；
    /// SQL中的@p0、@p1...依次取args的值。
    /// </summary>
    public static class DbHelper
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["SMSDB"].ConnectionString; }
        }

        public static MySqlConnection Open()
        {
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        public static MySqlCommand Command(MySqlConnection conn, string sql, params object[] args)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            }
            return cmd;
        }

        public static int ExecuteNonQuery(string sql, params object[] args)
        {
            using (MySqlConnection conn = Open())
            {
                return Command(conn, sql, args).ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql, params object[] args)
        {
            using (MySqlConnection conn = Open())
            {
                return Command(conn, sql, args).ExecuteScalar();
            }
        }
    }
}
