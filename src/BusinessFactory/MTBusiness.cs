/*
 * Moves MT messages through MySQL tables. Rows in mt_wait are claimed by switching state from 0 to
 * 1, and the result of each submit is upserted into mt_sent. Status reports later update mt_sent
 * by Msg_Id, or go into report_wait when no row matches. Rows left in state 1 go back to state 0
 * in two ways: per gateway at startup (UpdateMTWait), or by age across all gateways
 * (UpdateUnSendMsg). DeleteMTWait removes a row from the queue.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;
using TalveLia.SMS.APPCMPP2;
using TalveLia.SMS.DBFactory;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.BusinessFactory
{
    /// <summary>
    /// MT短信：待发送表mt_wait（state 0等待发送，1发送中），已发送表mt_sent，状态报告等待表report_wait
    /// </summary>
    public static class MTBusiness
    {
        /// <summary>
        /// 发送中超过这个分钟数的待发送数据重新等待发送
        /// </summary>
        private const int UnSendMinutes = 10;

        /// <summary>
        /// 取本网关最多count条等待发送的数据，并标记为发送中
        /// </summary>
        public static List<MTWaitInfo> GetMTWaitList(int count, ISMG ismg, string gatewayId)
        {
            // The select and the state updates share one connection and one transaction. FOR
            // UPDATE locks the chosen rows until Commit, so another reader running the same query
            // cannot claim them before they are marked state 1. With count 50, at most the 50
            // oldest rows by add_time are returned.
            List<MTWaitInfo> list = new List<MTWaitInfo>();
            using (MySqlConnection conn = DbHelper.Open())
            using (MySqlTransaction tran = conn.BeginTransaction())
            {
                MySqlCommand cmd = DbHelper.Command(conn,
                    "SELECT guid, mobile_no, sms_content, serv_code, fee_type, fee, long_serv_no, wap_url, msg_sum, msg_sub"
                    + " FROM mt_wait WHERE gateway_id=@p0 AND ismg=@p1 AND state=0 ORDER BY add_time LIMIT @p2 FOR UPDATE",
                    gatewayId, (int)ismg, count);
                // MySqlConnector requires the command to be enlisted in the connection's active
                // transaction explicitly; otherwise executing it throws.
                cmd.Transaction = tran;
                // The reader is closed before the UPDATE loop because a MySQL connection allows
                // only one open reader at a time.
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new MTWaitInfo
                        {
                            Guid = reader.GetString(0),
                            MOBILE_NO = reader.GetString(1),
                            SMS_CONTENT = reader.GetString(2),
                            SERV_CODE = reader.GetString(3),
                            FEE_TYPE = reader.GetString(4),
                            FEE = reader.GetString(5),
                            LONG_SERV_NO = reader.GetString(6),
                            WapURL = reader.GetString(7),
                            MSG_SUM = (uint)reader.GetInt32(8),
                            MSG_SUB = (uint)reader.GetInt32(9)
                        });
                    }
                }
                // Each claimed row is updated separately. state_time records the claim time that
                // UpdateUnSendMsg later compares against.
                foreach (MTWaitInfo mt in list)
                {
                    MySqlCommand update = DbHelper.Command(conn, "UPDATE mt_wait SET state=1, state_time=NOW() WHERE guid=@p0", mt.Guid);
                    update.Transaction = tran;
                    update.ExecuteNonQuery();
                }
                // If anything throws before this line, disposing the uncommitted transaction rolls
                // it back, so the rows stay in state 0 and no list is returned.
                tran.Commit();
            }
            return list;
        }

        /// <summary>
        /// 发送中太久而没有发出的数据重新等待发送。取数据线程不捕获异常，所以错误只记入日志。
        /// </summary>
        public static void UpdateUnSendMsg()
        {
            try
            {
                // Example: a row that has been in state 1 since 10:00 is still in state 1 when
                // this runs at 10:11, so it returns to state 0 and can be claimed again. This
                // applies to every gateway and ISMG.
                DbHelper.ExecuteNonQuery("UPDATE mt_wait SET state=0 WHERE state=1 AND state_time < NOW() - INTERVAL @p0 MINUTE", UnSendMinutes);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the calling thread carries on.
                log4netService.Error("UpdateUnSendMsg出错：" + ex.Message);
            }
        }

        /// <summary>
        /// 启动时把本网关上次留在发送中的数据重置为等待发送
        /// </summary>
        public static void UpdateMTWait(string gatewayId, ISMG ismg)
        {
            // Unlike UpdateUnSendMsg, there is no age limit here, but only rows of this gateway
            // and ISMG are reset.
            DbHelper.ExecuteNonQuery("UPDATE mt_wait SET state=0 WHERE gateway_id=@p0 AND ismg=@p1 AND state=1", gatewayId, (int)ismg);
        }

        public static void DeleteMTWait(MTWaitInfo mt, ISMG ismg)
        {
            // Deletes the row whatever its state, matching on both guid and ISMG.
            DbHelper.ExecuteNonQuery("DELETE FROM mt_wait WHERE guid=@p0 AND ismg=@p1", mt.Guid, (int)ismg);
        }

        /// <summary>
        /// 记录已发送的短信和ISMG返回的Msg_Id
        /// </summary>
        public static void UpdateMTInfo(SubmitInfo submit)
        {
            MTWaitInfo mt = submit.MTWait;
            // If the insert collides with a unique key of mt_sent, only the submit fields are
            // overwritten; mobile, content and long service number keep their first values.
            DbHelper.ExecuteNonQuery("INSERT INTO mt_sent (guid, mobile_no, sms_content, long_serv_no, seq_id, msg_id, submit_result, submit_time)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)"
                + " ON DUPLICATE KEY UPDATE seq_id=@p4, msg_id=@p5, submit_result=@p6, submit_time=@p7",
                mt.Guid, mt.MOBILE_NO, mt.SMS_CONTENT, mt.LONG_SERV_NO, submit.SeqID, submit.RespMsgID, submit.Result, submit.SubmitTime);
        }

        /// <summary>
        /// 用状态报告更新已发送的短信；没有对应的记录时返回false
        /// </summary>
        public static bool UpdateMTInfo(ReportInfo report)
        {
            // Rows are matched by the gateway's Msg_Id. A result of zero affected rows returns
            // false, which lets the caller fall back to AddReportWait.
            return DbHelper.ExecuteNonQuery("UPDATE mt_sent SET report_stat=@p0, report_done_time=@p1, report_time=@p2 WHERE msg_id=@p3",
                report.STAT, report.DONE_TIME, report.RECV_TIME, report.MSGID) > 0;
        }

        /// <summary>
        /// 记录找不到对应短信的状态报告
        /// </summary>
        public static void AddReportWait(ReportInfo report, ISMG ismg)
        {
            // The report is stored with its ISMG so that it can be matched against mt_sent later.
            DbHelper.ExecuteNonQuery("INSERT INTO report_wait (msg_id, stat, is_deliver, done_time, recv_time, mobile_no, ismg)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                report.MSGID, report.STAT, report.IS_DELIVER, report.DONE_TIME, report.RECV_TIME, report.MOBILE_NO, (int)ismg);
        }
    }
}
