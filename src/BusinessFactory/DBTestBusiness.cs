/*
 * Checks that the database can be reached by running a trivial query through DbHelper and letting
 * any failure propagate as an exception.
 */
using TalveLia.SMS.DBFactory;

namespace TalveLia.SMS.BusinessFactory
{
    public static class DBTestBusiness
    {
        /// <summary>
        /// 连接不上数据库时抛出异常
        /// </summary>
        public static void TestDB()
        {
            DbHelper.ExecuteScalar("SELECT 1");
        }
    }
}
