// A stand-in for the operator's ISMG (the CMPP 2.0 gateway, a server that can't be had here),
// for trying and testing APPCMPP2. It is NOT the real gateway: it answers logins and requests,
// reports DELIVRD when a SUBMIT asks, sends MO/ACTIVE_TEST/TERMINATE on request, prints each packet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ISMG
{
    /// <summary>CMPP 2.0服务器替身：监听127.0.0.1，每个连接一个线程，输出每个收到的数据包</summary>
    public class IsmgStub
    {
        private const uint CONNECT = 1, TERMINATE = 2, SUBMIT = 4, DELIVER = 5, ACTIVE_TEST = 8, RESP = 0x80000000;

        private readonly int _port;
        private readonly string _spid, _secret;
        private readonly TextWriter _out;
        private readonly List<Session> _sessions = new List<Session>();
        private TcpListener _listener;
        private volatile Session _current;
        private int _seq;
        /// <summary>接下来这么多个SUBMIT不应答（试重提）</summary>
        public int HoldSubmits;
        private long _msgId;

        /// <param name="port">端口，0表示任选（见Port）</param>
        /// <param name="output">输出，每行写时lock(output)</param>
        public IsmgStub(int port, string spid, string secret, TextWriter output)
        {
            _port = port;
            _spid = spid ?? "";
            _secret = secret ?? "";
            _out = output ?? TextWriter.Null;
            _msgId = (long)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds << 20;
        }

        /// <summary>实际监听的端口（Start之后）</summary>
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            Print("ISMG stand-in listening on 127.0.0.1:" + Port + " spid=" + _spid);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_sessions) foreach (Session s in _sessions.ToArray()) Close(s);
        }

        /// <summary>MO上行短信（手机号码发给dest），UCS2，最多70字</summary>
        public bool SendMo(string mobile, string dest, string text)
        {
            Session s = Current("mo");
            if (s == null) return false;
            byte[] content = Encoding.BigEndianUnicode.GetBytes(text ?? "");
            if (content.Length > 140) Array.Resize(ref content, 140);
            ulong msgId = NewMsgId();
            uint seq = SendDeliver(s, msgId, dest, mobile, 8, 0, content);
            Print(string.Format("sent MO DELIVER seq={0} msgid={1} mobile={2} dest={3} text={4}",
                seq, msgId, mobile, dest, Encoding.BigEndianUnicode.GetString(content)));
            return true;
        }

        public bool SendActiveTest()
        {
            Session s = Current("active");
            if (s == null) return false;
            Print("sent ACTIVE_TEST seq=" + Send(s, ACTIVE_TEST, NextSeq(), new byte[0]));
            return true;
        }

        /// <summary>TERMINATE，约一秒后关闭该连接</summary>
        public bool SendTerminate()
        {
            Session s = Current("terminate");
            if (s == null) return false;
            Print("sent TERMINATE seq=" + Send(s, TERMINATE, NextSeq(), new byte[0]) + ", closing in 1 s");
            new Thread(() => { Thread.Sleep(1000); Close(s); }) { IsBackground = true }.Start();
            return true;
        }

        private Session Current(string cmd)
        {
            Session s = _current;
            if (s == null) Print(cmd + ": no logged-in connection");
            return s;
        }

        private class Session
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public string Name;
            public volatile bool Closed;
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Session s = new Session { Client = client, Stream = client.GetStream(), Name = client.Client.RemoteEndPoint.ToString() };
                lock (_sessions) _sessions.Add(s);
                new Thread(() => Serve(s)) { IsBackground = true }.Start();
            }
        }

        private void Serve(Session s)
        {
            Print("accepted " + s.Name);
            try
            {
                while (true)
                {
                    byte[] p = Read(s, new byte[4]);
                    uint length = BE32(p, 0);
                    if (length < 12 || length > 100000) throw new IOException("bad Total_Length " + length);
                    Array.Resize(ref p, (int)length);
                    if (!Handle(s, Read(s, p, 4))) break;
                }
            }
            catch (Exception ex)
            {
                if (!s.Closed) Print("connection " + s.Name + ": " + ex.Message);
            }
            Close(s);
        }

        /// <summary>从offset起读满data</summary>
        private static byte[] Read(Session s, byte[] data, int offset = 0)
        {
            for (int n; offset < data.Length; offset += n)
            {
                n = s.Stream.Read(data, offset, data.Length - offset);
                if (n <= 0) throw new IOException("closed by peer");
            }
            return data;
        }

        /// <summary>发送一个数据包，返回seq</summary>
        private uint Send(Session s, uint cmd, uint seq, byte[] body)
        {
            byte[] p = Cat(B32((uint)(12 + body.Length)), B32(cmd), B32(seq), body);
            try { lock (s) s.Stream.Write(p, 0, p.Length); }
            catch (Exception ex) { Print("send to " + s.Name + " failed: " + ex.Message); }
            return seq;
        }

        private void Close(Session s)
        {
            lock (_sessions) if (!_sessions.Remove(s)) return;
            s.Closed = true;
            if (_current == s) _current = null;
            s.Client.Close();
            Print("closed " + s.Name);
        }

        /// <summary>处理一个数据包，返回false时关闭连接</summary>
        private bool Handle(Session s, byte[] p)
        {
            uint cmd = BE32(p, 4), seq = BE32(p, 8);
            switch (cmd)
            {
                case CONNECT: OnConnect(s, seq, p); break;
                case SUBMIT: OnSubmit(s, seq, p); break;
                case ACTIVE_TEST: Print("ACTIVE_TEST seq=" + seq); Send(s, ACTIVE_TEST | RESP, seq, new byte[1]); break;
                case TERMINATE: Print("TERMINATE seq=" + seq); Send(s, TERMINATE | RESP, seq, new byte[0]); return false;
                case DELIVER | RESP:
                    Print(string.Format("DELIVER_RESP seq={0} msgid={1} result={2}", seq, BE64(p, 12), p[20]));
                    break;
                case ACTIVE_TEST | RESP: Print("ACTIVE_TEST_RESP seq=" + seq); break;
                case TERMINATE | RESP: Print("TERMINATE_RESP seq=" + seq); break;
                default: Print(string.Format("UNKNOWN cmd=0x{0:X8} seq={1} length={2}", cmd, seq, p.Length)); break;
            }
            return true;
        }

        /// <summary>验证Source_Addr和AuthenticatorSource，正确Status 0，错误Status 3（连接不断开）</summary>
        private void OnConnect(Session s, uint seq, byte[] p)
        {
            string spid = Str(p, 12, 6), ts = BE32(p, 35).ToString("D10");
            byte[] auth = p.Skip(18).Take(16).ToArray();
            byte[] expect = Md5(Encoding.ASCII.GetBytes(_spid + new string('\0', 9) + _secret + ts));
            byte[] status = { (byte)(spid == _spid && auth.SequenceEqual(expect) ? 0 : 3) };
            Print(string.Format("CONNECT seq={0} spid={1} version=0x{2:X2} timestamp={3} status={4}", seq, spid, p[34], ts, status[0]));
            Send(s, CONNECT | RESP, seq, Cat(status, Md5(Cat(status, auth, Encoding.ASCII.GetBytes(_secret))), new byte[] { 0x20 }));
            if (status[0] == 0) _current = s;
        }

        /// <summary>解码SUBMIT，以新Msg_Id应答；Registered_Delivery为1时给每个号码发DELIVRD状态报告</summary>
        private void OnSubmit(Session s, uint seq, byte[] p)
        {
            ulong msgId = NewMsgId();
            string[] mobiles;
            string srcId;
            int rd;
            // 包内偏移（含12字节消息头）：20 Pk_total，21 Pk_number，22 Registered_Delivery，24 Service_Id，
            // 57 TP_udhi，58 Msg_Fmt，59 Msg_src，107 Src_Id，128 DestUsr_tl，129 Dest_terminal_Id
            try
            {
                rd = p[22];
                int udhi = p[57], fmt = p[58];
                srcId = Str(p, 107, 21);
                mobiles = new string[p[128]];
                int i = 129;
                for (int k = 0; k < mobiles.Length; k++, i += 21) mobiles[k] = Str(p, i, 21);
                int length = p[i++];
                if (i + length > p.Length) throw new IndexOutOfRangeException();
                int skip = udhi == 1 && length > 0 ? p[i] + 1 : 0;
                // Msg_Fmt 4，用户数据头是目的端口2948的端口寻址：WAP Push
                bool wap = fmt == 4 && skip == 7 && p[i + 1] == 5 && (p[i + 3] << 8 | p[i + 4]) == 2948;
                string text = (wap ? DecodeWapPush(p, i + skip, i + length) : "text=" + Decode(fmt, p, i + skip, Math.Max(0, length - skip)))
                    .Replace("\r", "\\r").Replace("\n", "\\n");
                Print(string.Format("SUBMIT seq={0} mobile={1} part={2}/{3} src={4} service={5} msg_src={6} rd={7} fmt={8} msgid={9} {10}",
                    seq, string.Join(",", mobiles), p[21], p[20], srcId, Str(p, 24, 10), Str(p, 59, 6), rd, fmt, msgId, text));
            }
            catch (Exception)
            {
                Print("SUBMIT seq=" + seq + ": bad packet (length " + p.Length + "), answered Result 1");
                Send(s, SUBMIT | RESP, seq, Cat(B64(msgId), new byte[] { 1 }));
                return;
            }
            if (HoldSubmits > 0)
            {
                HoldSubmits--;
                Print("SUBMIT seq=" + seq + ": held, not answered");
                return;
            }
            Send(s, SUBMIT | RESP, seq, Cat(B64(msgId), new byte[] { 0 }));
            if (rd != 1) return;

            string now = DateTime.Now.ToString("yyMMddHHmm");
            foreach (string mobile in mobiles)
            {
                byte[] report = Cat(B64(msgId), Fix("DELIVRD", 7), Fix(now, 10), Fix(now, 10), Fix(mobile, 21), B32(seq));
                uint dseq = SendDeliver(s, NewMsgId(), srcId, mobile, 0, 1, report);
                Print(string.Format("sent report DELIVER seq={0} msgid={1} mobile={2} stat=DELIVRD", dseq, msgId, mobile));
            }
        }

        /// <summary>发送DELIVER（MO或状态报告），返回seq</summary>
        private uint SendDeliver(Session s, ulong msgId, string destId, string mobile, byte fmt, byte rd, byte[] content)
        {
            // new byte[12]: Service_Id, TP_pid, TP_udhi
            byte[] body = Cat(B64(msgId), Fix(destId, 21), new byte[12], new[] { fmt }, Fix(mobile, 21),
                new[] { rd, (byte)content.Length }, content, new byte[8]);
            return Send(s, DELIVER, NextSeq(), body);
        }

        private uint NextSeq() { return (uint)Interlocked.Increment(ref _seq); }

        private ulong NewMsgId() { return (ulong)Interlocked.Increment(ref _msgId); }

        /// <summary>写一行到输出（线程安全）</summary>
        public void Print(string line)
        {
            lock (_out) { _out.WriteLine(line); _out.Flush(); }
        }

        /// <summary>Msg_Fmt 8 UCS2，15 GBK，其余ASCII</summary>
        private static string Decode(int fmt, byte[] p, int i, int n)
        {
            Encoding e = fmt == 8 ? Encoding.BigEndianUnicode : fmt == 15 ? Encoding.GetEncoding(936) : Encoding.ASCII;
            return e.GetString(p, i, n);
        }

        /// <summary>WAP Push SI：跳过WSP头和WBXML头，href和文本是其后的两个内联字符串（0x03 ... 0x00），返回"wap=href text=文本"</summary>
        private static string DecodeWapPush(byte[] p, int i, int end)
        {
            i += 2;//Transaction ID，PDU类型
            i += p[i] + 1 + 4;//头长度和头，WBXML版本、公共标识、字符集、字符串表长度
            List<string> strings = new List<string>();
            for (; i < end; i++)
            {
                if (p[i] != 3) continue;
                int z = Array.IndexOf(p, (byte)0, i + 1, end - i - 1);
                strings.Add(Encoding.UTF8.GetString(p, i + 1, z - i - 1));
                i = z;
            }
            return "wap=" + strings[0] + " text=" + strings[1];
        }

        private static byte[] Md5(byte[] data) { using (MD5 md5 = MD5.Create()) return md5.ComputeHash(data); }

        private static byte[] Cat(params byte[][] parts) { return parts.SelectMany(b => b).ToArray(); }

        /// <summary>定长八位组字符串，补0x00</summary>
        private static byte[] Fix(string v, int n)
        {
            byte[] b = Encoding.ASCII.GetBytes(v ?? "");
            Array.Resize(ref b, n);
            return b;
        }

        private static string Str(byte[] p, int i, int n) { return Encoding.ASCII.GetString(p, i, n).TrimEnd('\0'); }

        private static uint BE32(byte[] p, int i) { return (uint)(p[i] << 24 | p[i + 1] << 16 | p[i + 2] << 8 | p[i + 3]); }

        private static ulong BE64(byte[] p, int i) { return (ulong)BE32(p, i) << 32 | BE32(p, i + 4); }

        private static byte[] B32(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        private static byte[] B64(ulong v) { return Cat(B32((uint)(v >> 32)), B32((uint)v)); }
    }
}
