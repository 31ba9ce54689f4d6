/*
 * Stores one received MO message as a row in mo_info, passing every field as a positional @pN
 * parameter through DbHelper and storing the ISMG enum as its integer value.
 */
using TalveLia.SMS.DBFactory;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.BusinessFactory
{
    public static class MOBusiness
    {
        public static void AddMOInfo(MOInfo mo)
        {
            DbHelper.ExecuteNonQuery("INSERT INTO mo_info (guid, msg_id, recv_time, long_serv_no, serv_code, mobile_no, ismg, sms_content, remark, program_id)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                mo.Guid, mo.MSGID, mo.RECV_TIME, mo.LONG_SERV_NO, mo.SERV_CODE, mo.MOBILE_NO, (int)mo.ISMG, mo.SMS_CONTENT, mo.REMARK, mo.PROGRAM_ID);
        }
    }
}
