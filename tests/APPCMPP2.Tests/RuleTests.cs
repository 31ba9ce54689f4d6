/*
 * Tests the parts the jobs depend on by building them directly, without MainForm: the split rule,
 * the two Guid caches, DELIVER packets built byte by byte and decoded, a CMPPClient whose CONNECT
 * and SUBMIT are read raw from a TcpListener, a login refused by IsmgStub, and how ThreadBase
 * workers start, suspend and stop. The network tests bind port 0 so the system picks a free port.
 * The worker tests reach ThreadBase's private _thread through reflection to read its ThreadState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TalveLia.SMS.APPCMPP2;
using TalveLia.SMS.APPCMPP2.MyThread;
using TalveLia.SMS.APPCMPP2.MyThread.CMPPThread;
using TalveLia.SMS.APPCMPP2.MyThread.DataThread;
using TalveLia.SMS.BusinessFactory;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;
using Xunit;

namespace APPCMPP2.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: packets, the split rule, the two Guid caches, the refused
    /// login and the worker states that IsAllThreadStop and a resumed start read.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Reads one packet: the 4-byte big-endian Total_Length first, then the rest. Both loops
        /// repeat because NetworkStream.Read may return fewer bytes than asked for. The returned
        /// array starts with those 4 length bytes.
        /// </summary>
        private static byte[] Read(NetworkStream s)
        {
            byte[] head = new byte[4];
            for (int n = 0; n < 4; n += s.Read(head, n, 4 - n)) { }
            // For example, a head of 0,0,0,13 gives a 13-byte packet.
            byte[] packet = new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]];
            head.CopyTo(packet, 0);
            for (int n = 4; n < packet.Length; n += s.Read(packet, n, packet.Length - n)) { }
            return packet;
        }

        [Fact]
        public void SplitRule_SeventyCharactersFitOneMessage_LongerGoesInPartsOf67()
        {
            // 70 characters still fit one message; the 71st makes a split necessary.
            Assert.False(MTFactory.checkSplitSMSContent(new string('字', 70)));
            Assert.True(MTFactory.checkSplitSMSContent(new string('字', 71)));
            // 67 + 67 + 1 = 135 characters give three parts keyed from 1, and the last part holds
            // only the remainder.
            Dictionary<int, string> parts = MTFactory.SplitContent(new string('a', 67) + new string('b', 67) + "c");
            Assert.Equal(new[] { 1, 2, 3 }, parts.Keys);
            Assert.Equal(new[] { new string('a', 67), new string('b', 67), "c" }, parts.Values);
        }

        [Fact]
        public void GuidCaches_FetchAndSubmitAreSeparate()
        {
            string guid = Guid.NewGuid().ToString();
            DetectionBusiness.Instance.addSubmitMessageToCache(guid);
            // A Guid added to the submit cache is seen by DetectionBusiness but not by
            // CheckRepeat, so the fetch and submit caches are kept apart.
            Assert.True(DetectionBusiness.Instance.checkMessageId(guid));
            Assert.False(CheckRepeat.Instance.checkMessageId(guid));
        }

        [Fact]
        public void Deliver_StatusReportAndMoContentAreDecoded()
        {
            MemoryStream report = new MemoryStream();
            // Msg_Id is 8 big-endian bytes, so 0x30 0x39 gives 12345.
            report.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0x30, 0x39 }, 0, 8);
            // Stat (7 bytes), Submit_time and Done_time (10 bytes each), Dest_terminal_Id padded
            // to 21 bytes, and a 4-byte SMSC_sequence: 60 bytes in all with the Msg_Id.
            foreach (string field in new[] { "UNDELIV", "2612150930", "2612150931", "13900000009".PadRight(21, '\0'), "\0\0\0\x07" })
            {
                byte[] b = Encoding.ASCII.GetBytes(field);
                report.Write(b, 0, b.Length);
            }
            // Registered_Delivery 1 marks the content as a status report, which is then decoded
            // from deliver.Report.
            CMPP_DELIVER deliver = new CMPP_DELIVER(Deliver(1, 0, report.ToArray()));
            Assert.Equal(1, deliver.Registered_Delivery);
            CMPP_Msg_Content content = new CMPP_Msg_Content(deliver.Report);
            Assert.Equal(12345UL, content.Msg_Id);
            Assert.Equal("UNDELIV", content.Stat);
            Assert.Equal("2612150931", content.Done_time);
            Assert.Equal("13900000009", content.Dest_terminal_Id);

            // Msg_Fmt 8 is UCS-2, which matches the big-endian Unicode bytes of the content.
            CMPP_DELIVER mo = new CMPP_DELIVER(Deliver(0, 8, Encoding.BigEndianUnicode.GetBytes("上行abc")));
            Assert.Equal("上行abc", mo.Msg_Content);
            Assert.Equal("13900000009", mo.Src_terminal_Id);
            Assert.Equal("1065800001", mo.Dest_Id);
        }

        /// <summary>
        /// Builds a DELIVER body in field order: Msg_Id (8 zero bytes), Dest_Id (21), Service_Id
        /// (10), TP_pid, TP_udhi, Msg_Fmt, Src_terminal_Id (21), Registered_Delivery, Msg_Length,
        /// the content and 8 reserved bytes, so the body is 73 bytes plus the content. The 12-byte
        /// header uses Sequence_Id 7.
        /// </summary>
        private static byte[] Deliver(byte registeredDelivery, byte fmt, byte[] content)
        {
            MemoryStream body = new MemoryStream();
            body.Write(new byte[8], 0, 8);
            // Dest_Id padded to 21 bytes plus a Service_Id of 10 bytes make the 31 bytes written.
            body.Write(Encoding.ASCII.GetBytes("1065800001".PadRight(21, '\0') + "SERVICE\0\0\0"), 0, 31);
            body.Write(new byte[] { 0, 0, fmt }, 0, 3);
            body.Write(Encoding.ASCII.GetBytes("13900000009".PadRight(21, '\0')), 0, 21);
            body.WriteByte(registeredDelivery);
            body.WriteByte((byte)content.Length);
            body.Write(content, 0, content.Length);
            body.Write(new byte[8], 0, 8);
            byte[] packet = new byte[12 + body.Length];
            new MessageHeader((uint)packet.Length, CMPP_Command_Id.CMPP_DELIVER, 7).ToBytes().CopyTo(packet, 0);
            body.ToArray().CopyTo(packet, 12);
            return packet;
        }

        [Fact]
        public void Client_ConnectAuthenticatesAndALongTextPartCarriesItsHeader()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            CMPPClient client = new CMPPClient(new Queue<byte[]>(), new SyncEvents());
            try
            {
                client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "901234", "secret", 5);
                NetworkStream s = listener.AcceptTcpClient().GetStream();
                byte[] connect = Read(s);
                Assert.Equal(CMPP_Command_Id.CMPP_CONNECT, new MessageHeader(connect).Command_Id);
                // The timestamp is read from packet bytes 35-38 (12 header + 6 Source_Addr + 16
                // authenticator + 1 version) and formatted as 10 digits with leading zeros, the
                // form the digest input uses.
                string timestamp = ((uint)(connect[35] << 24 | connect[36] << 16 | connect[37] << 8 | connect[38])).ToString("D10");
                // The expected authenticator is the MD5 of the Source_Addr, 9 zero bytes, the
                // secret and the timestamp, and it sits at offset 18, right after the header and
                // the Source_Addr.
                byte[] auth = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("901234" + new string('\0', 9) + "secret" + timestamp));
                Assert.Equal(auth, connect.Skip(18).Take(16));

                client.Submit(0, "13900000003", "第二部分", 9, "SERV", "01", "0", "1065800001", "", 3, 2);
                byte[] submit = Read(s);
                Assert.Equal(9u, new MessageHeader(submit).Sequence_Id);
                // Packet bytes 20-22 are body offsets 8-10: Pk_total 3, Pk_number 2,
                // Registered_Delivery 1.
                Assert.Equal(new byte[] { 3, 2, 1 }, submit.Skip(20).Take(3));
                // Body offset 45 is TP_udhi, set to 1 because the part carries a user data header;
                // offset 46 is Msg_Fmt 8, which is UCS-2.
                Assert.Equal(1, submit[12 + 45]);
                Assert.Equal(8, submit[12 + 46]);
                // Body offset 138 is Msg_Length; the fixed fields before it add up to 138 bytes.
                int length = submit[12 + 138];
                // 6 header bytes plus 4 characters at 2 bytes each.
                Assert.Equal(6 + 8, length);
                // A concatenation header: element length 5, element 0 with length 3, then
                // reference 9, total 3 and part 2.
                Assert.Equal(new byte[] { 5, 0, 3, 9, 3, 2 }, submit.Skip(12 + 139).Take(6));
                Assert.Equal("第二部分", Encoding.BigEndianUnicode.GetString(submit, 12 + 145, 8));
            }
            finally
            {
                client.Exit();
                listener.Stop();
            }
        }

        [Fact]
        public void WrongPassword_LoginIsRefusedInWords()
        {
            // Port 0 lets a free port be chosen; the client later connects to ismg.Port.
            global::ISMG.IsmgStub ismg = new global::ISMG.IsmgStub(0, "901234", "right", new StringWriter());
            ismg.Start();
            Queue<byte[]> receiveQueue = new Queue<byte[]>();
            SyncEvents events = new SyncEvents();
            CMPPClient client = new CMPPClient(receiveQueue, events);
            ReceiveThread receive = new ReceiveThread(client, events, receiveQueue, new Queue<MOInfo>(), new SyncEvents(),
                new Queue<ReportInfo>(), new SyncEvents(), new Queue<byte[]>(), new SyncEvents());
            List<string> messages = new List<string>();
            // The event is raised on the worker thread, so the list is locked on both sides.
            receive.MsgEvent += (msg, level) => { lock (messages) messages.Add(msg); };
            try
            {
                receive.StartRun();
                client.IsConnected = true;
                client.Connect("127.0.0.1", ismg.Port, "901234", "wrong", 1);
                // The refusal must be reported in words containing the authentication error text,
                // and the client then marks itself as not connected.
                Assert.True(AppFixture.Until(() => { lock (messages) return messages.Any(m => m.Contains("认证错")); }, 10));
                Assert.False(client.IsConnected);
            }
            finally
            {
                receive.Stop();
                client.Exit();
                ismg.Stop();
            }
        }

        [Fact]
        public void IsStop_WorkerThatEndedByItsOwnStopIsStopped()
        {
            SyncEvents events = new SyncEvents();
            // Setting ExitThreadEvent makes the worker end its own loop, without Stop; IsStop must
            // then report it as stopped.
            DBTestThread worker = new DBTestThread(events);
            worker.StartRun();
            Assert.False(worker.IsStop());
            events.ExitThreadEvent.Set();
            Assert.True(AppFixture.Until(() => worker.IsStop(), 10));
        }

        [Fact]
        public void StartRun_ResumesAWorkerSuspendedWhileItWaits()
        {
            SyncEvents events = new SyncEvents();
            DBTestThread worker = new DBTestThread(events);
            List<bool> results = new List<bool>();
            worker.DBTestEvent += r => { lock (results) results.Add(r); };
            worker.StartRun();
            // The first DBTestEvent shows that the worker has reached its loop before it is
            // suspended.
            Assert.True(AppFixture.Until(() => { lock (results) return results.Count == 1; }, 10));
            worker.Suspend();
            Thread thread = (Thread)typeof(ThreadBase).GetField("_thread", AppFixture.Private).GetValue(worker);
            // Either flag is accepted, since the suspension may still be pending.
            Assert.NotEqual(0, (int)(thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)));
            // The second StartRun must resume the same Thread object, not start another one, which
            // is checked on the thread that was read above.
            worker.StartRun();
            Assert.Equal(0, (int)(thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)));
            events.ExitThreadEvent.Set();
            Assert.True(AppFixture.Until(() => worker.IsStop(), 10));
        }

        [Fact]
        public void Stop_EndsWorkersSuspendedWhileTheyWait()
        {
            // other stands for the events of queues that this test never feeds.
            SyncEvents events = new SyncEvents(), other = new SyncEvents();
            ThreadBase[] workers =
            {
                new ReceiveThread(new CMPPClient(new Queue<byte[]>(), other), events, new Queue<byte[]>(), new Queue<MOInfo>(), other,
                    new Queue<ReportInfo>(), other, new Queue<byte[]>(), other),
                new MOInfoThread(new SyncEvents(), new Queue<MOInfo>()),
            };
            foreach (ThreadBase worker in workers)
            {
                worker.StartRun();
                Thread thread = (Thread)typeof(ThreadBase).GetField("_thread", AppFixture.Private).GetValue(worker);
                // The test waits for WaitSleepJoin so that each worker is suspended while it is
                // waiting.
                Assert.True(AppFixture.Until(() => (thread.ThreadState & ThreadState.WaitSleepJoin) != 0, 10));
                worker.Suspend();
                worker.Stop();
                // Stop must end the thread within 5 s even though it was suspended, and the
                // message names the worker that did not end.
                Assert.True(AppFixture.Until(() => !thread.IsAlive, 5), worker.GetType().Name + " did not end");
            }
        }
    }
}
