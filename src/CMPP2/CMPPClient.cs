/*
 * Speaks CMPP 2.0 over a single TCP connection. Each request method builds a body, prefixes a
 * 12-byte MessageHeader, and writes the packet under _sendLock. A background receive thread reads
 * length-prefixed packets and pushes each complete packet into the shared queue, signalling
 * NewItemEvent for a consumer. Connect must come first: it opens the socket, starts or resumes the
 * thread and sends CMPP_CONNECT. IsConnected is set afterwards by whoever handles CONNECT_RESP.
 * Send and receive failures clear IsConnected and are reported through ErrorEvent instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// CMPP 2.0客户端。发送各种请求；自己的接收线程把收到的每个完整数据包放入接收队列，
    /// 并设置NewItemEvent，由数据分发线程处理。
    /// </summary>
    public class CMPPClient
    {
        /// <summary>
        /// Shared with the consumer. Both sides must lock the queue's ICollection.SyncRoot, as Run
        /// does before each Enqueue.
        /// </summary>
        private Queue<byte[]> _receiveQueue;
        private SyncEvents _syncEvents;
        private Thread _thread;
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private string _spid;
        /// <summary>
        /// Both flags are volatile because the receive thread reads them while other threads write
        /// them.
        /// </summary>
        private volatile bool _isConnected;
        private volatile bool _stop;
        /// <summary>
        /// 同步发送和更换连接
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// 有了新连接或要停止时唤醒接收线程
        /// </summary>
        private readonly AutoResetEvent _socketEvent = new AutoResetEvent(false);

        public event Action<string> ErrorEvent;
        public event Action<string> MsgEvent;
        public event Action<object, ThreadState> ThreadStateEvent;

        public CMPPClient(Queue<byte[]> receiveQueue, SyncEvents syncEvents)
        {
            // Either argument being null fails construction, since Run needs both the queue and
            // NewItemEvent.
            if (receiveQueue == null || syncEvents == null) throw new Exception("CMPPClient参数不能为空！");
            _receiveQueue = receiveQueue;
            _syncEvents = syncEvents;
        }

        /// <summary>
        /// 已登录ISMG（由CONNECT_RESP设置）
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        #region 请求

        /// <summary>
        /// 打开连接，启动或恢复接收线程，发送CMPP_CONNECT
        /// </summary>
        public void Connect(string ip, int port, string spid, string passwd, uint seq)
        {
            // The old socket is closed under the same lock Send uses, so a reconnect never
            // interleaves with a packet being written. Closing it also makes any read still
            // blocked on the old stream fail; Run then sees that stream no longer matches _stream
            // and ignores the error.
            lock (_sendLock)
            {
                CloseSocket();
                TcpClient client = new TcpClient();
                // If the TCP connect fails, the exception leaves Connect with the old socket
                // already closed and _stream null.
                client.Connect(ip, port);
                _tcpClient = client;
                _stream = client.GetStream();
            }
            _spid = spid;
            StartReceive();
            OnMsg(string.Format("已连接服务器{0}:{1}，正在登录...", ip, port));

            // Example: 15 March, 14:30:05 gives "0315143005". The same string feeds the MD5 input
            // and, parsed as 315143005, the Timestamp field.
            string timestamp = DateTime.Now.ToString("MMddHHmmss");
            MemoryStream body = new MemoryStream();
            CMPPUtil.WriteString(body, spid, 6);
            // AuthenticatorSource is the MD5 of the SP id, nine zero bytes, the password and the
            // timestamp, all as ASCII.
            byte[] auth = Encoding.ASCII.GetBytes(spid + new string('\0', 9) + passwd + timestamp);
            using (MD5 md5 = MD5.Create())
            {
                body.Write(md5.ComputeHash(auth), 0, 16);
            }
            // Version byte: high nibble 2, low nibble 0.
            body.WriteByte(0x20);
            CMPPUtil.WriteUInt32(body, UInt32.Parse(timestamp));
            // Login is not confirmed here; IsConnected stays unchanged until the CONNECT_RESP
            // handler sets it.
            Send(CMPP_Command_Id.CMPP_CONNECT, seq, body.ToArray());
        }

        /// <summary>
        /// 发送CMPP_SUBMIT（要求状态报告）。wapUrl为空时是UCS2编码的文本，长短信的一部分带6字节的消息头；
        /// 否则是WAP Push（见WapPush）。
        /// </summary>
        public void Submit(ulong msgId, string mobile, string content, uint seq, string servCode, string feeType,
            string fee, string srcId, string wapUrl, uint pkTotal, uint pkNumber)
        {
            bool isWap = !string.IsNullOrEmpty(wapUrl);
            // Text is UCS2 big-endian, two bytes per character, so 70 characters fill 140 bytes. A
            // null content is sent as empty.
            byte[] text = isWap ? WapPush(wapUrl, content) : Encoding.BigEndianUnicode.GetBytes(content ?? "");
            // Only non-WAP messages with more than one part get the concatenation header. WAP Push
            // data carries its own port-addressing header.
            bool isPart = !isWap && pkTotal > 1;
            MemoryStream body = new MemoryStream();
            CMPPUtil.WriteUInt64(body, msgId);
            body.WriteByte((byte)pkTotal);
            body.WriteByte((byte)pkNumber);
            // 1 asks the gateway for a status report, which later arrives as a CMPP_DELIVER with
            // Registered_Delivery 1.
            body.WriteByte(1);//Registered_Delivery
            body.WriteByte(0);//Msg_level
            CMPPUtil.WriteString(body, servCode, 10);
            body.WriteByte(0);//Fee_UserType
            CMPPUtil.WriteString(body, "", 21);//Fee_terminal_Id
            body.WriteByte(0);//TP_pId
            // TP_udhi tells the handset that the content starts with a user data header.
            body.WriteByte((byte)(isPart || isWap ? 1 : 0));//TP_udhi
            body.WriteByte((byte)(isWap ? 4 : 8));//Msg_Fmt 二进制或UCS2
            CMPPUtil.WriteString(body, _spid, 6);
            CMPPUtil.WriteString(body, feeType, 2);
            CMPPUtil.WriteString(body, fee, 6);
            CMPPUtil.WriteString(body, "", 17);//ValId_Time
            CMPPUtil.WriteString(body, "", 17);//At_Time
            CMPPUtil.WriteString(body, srcId, 21);
            body.WriteByte(1);//DestUsr_tl
            CMPPUtil.WriteString(body, mobile, 21);
            // Msg_Length covers the header plus the text. Example: a 67-character part is 134 + 6
            // = 140 bytes.
            body.WriteByte((byte)(text.Length + (isPart ? 6 : 0)));
            if (isPart)
            {
                // Concatenation header: length 5, element 0 with 3 data bytes, then the reference,
                // total and part number. The reference is the low byte of seq, the same value used
                // as this packet's Sequence_Id.
                body.Write(new byte[] { 5, 0, 3, (byte)seq, (byte)pkTotal, (byte)pkNumber }, 0, 6);
            }
            body.Write(text, 0, text.Length);
            CMPPUtil.WriteString(body, "", 8);//Reserve
            Send(CMPP_Command_Id.CMPP_SUBMIT, seq, body.ToArray());
        }

        /// <summary>
        /// WAP Push的Service Indication：用户数据头（16位端口，目的2948，源9200），WSP Push头
        /// （application/vnd.wap.sic），WBXML编码的SI文档（href为url，文本为text，UTF-8）
        /// </summary>
        private static byte[] WapPush(string url, string text)
        {
            // Fixed byte sequence for the WAP Push payload, with the field meanings given in its
            // comments.
            List<byte> data = new List<byte>
            {
                6, 5, 4, 0x0B, 0x84, 0x23, 0xF0,//UDH：端口寻址
                1, 6, 1, 0xAE,//WSP：Transaction ID，Push，头长度，application/vnd.wap.sic
                2, 5, 0x6A, 0,//WBXML 1.2，SI 1.0，UTF-8，无字符串表
                0x45, 0xC6, 0x0B, 3//<si><indication href="
            };
            data.AddRange(Encoding.UTF8.GetBytes(url));
            data.AddRange(new byte[] { 0, 1, 3 });//">
            data.AddRange(Encoding.UTF8.GetBytes(text ?? ""));
            data.AddRange(new byte[] { 0, 1, 1 });//</indication></si>
            return data.ToArray();
        }

        public void ActiveTest(uint seq)
        {
            // ACTIVE_TEST has no body, so the packet is just the 12-byte header.
            Send(CMPP_Command_Id.CMPP_ACTIVE_TEST, seq, new byte[0]);
        }

        public void ActiveResp(uint seq)
        {
            // The one-byte body is the Reserved field, sent as zero.
            Send(CMPP_Command_Id.CMPP_ACTIVE_TEST_RESP, seq, new byte[1]);
        }

        public void DeliverResp(ulong msgId, int result, uint seq)
        {
            MemoryStream body = new MemoryStream();
            CMPPUtil.WriteUInt64(body, msgId);
            // The result is cast to a byte, so only its low 8 bits are sent.
            body.WriteByte((byte)result);
            Send(CMPP_Command_Id.CMPP_DELIVER_RESP, seq, body.ToArray());
        }

        public void Terminate(uint seq)
        {
            Send(CMPP_Command_Id.CMPP_TERMINATE, seq, new byte[0]);
            // The client is marked disconnected immediately, without waiting for TERMINATE_RESP;
            // the socket stays open until StopReceive or Connect closes it.
            _isConnected = false;
        }

        /// <summary>
        /// 发送失败时断开连接并通知ErrorEvent，不抛出异常
        /// </summary>
        private void Send(CMPP_Command_Id commandId, uint seq, byte[] body)
        {
            // Total_Length counts the header too. Example: a 21-byte body gives a 33-byte packet.
            byte[] packet = new byte[MessageHeader.Length + body.Length];
            new MessageHeader((uint)packet.Length, commandId, seq).ToBytes().CopyTo(packet, 0);
            body.CopyTo(packet, MessageHeader.Length);
            try
            {
                lock (_sendLock)
                {
                    // Thrown inside the try, so a missing connection is reported through
                    // ErrorEvent like any other write failure.
                    if (_stream == null) throw new IOException("没有连接服务器");
                    _stream.Write(packet, 0, packet.Length);
                }
            }
            catch (Exception ex)
            {
                // A failed write only clears IsConnected. The socket is left for the receive
                // thread or the next Connect to close.
                _isConnected = false;
                OnError("发送" + commandId + "失败：" + ex.Message);
            }
        }

        #endregion

        #region 接收线程

        private void StartReceive()
        {
            _stop = false;
            // A new thread is created when there is none or the old one has ended, because a
            // finished Thread cannot be restarted. A suspended one is resumed instead.
            if (_thread == null || (_thread.ThreadState & (ThreadState.Stopped | ThreadState.Aborted)) != 0)
            {
                _thread = new Thread(Run);
                _thread.IsBackground = true;
                OnThreadState(ThreadState.Running);
                _thread.Start();
            }
            else if ((_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                OnThreadState(ThreadState.Running);
                _thread.Resume();
            }
            // Wakes Run if it is waiting because _stream was null.
            _socketEvent.Set();
        }

        private void Run()
        {
            while (!_stop)
            {
                // The stream is read once into a local, so that after a failure the catch can tell
                // whether Connect or StopReceive has since replaced or cleared it.
                NetworkStream stream = _stream;
                if (stream == null)
                {
                    // Blocks until StartReceive or StopReceive signals, instead of spinning while
                    // there is no connection.
                    _socketEvent.WaitOne();
                    continue;
                }
                byte[] packet;
                try
                {
                    // The 4-byte Total_Length is read first, then the rest of the packet with
                    // those 4 bytes copied in front. Example: 00 00 00 1D means 29 bytes in total,
                    // so 25 more are read.
                    byte[] length = ReadFull(stream, 4, 0, null);
                    packet = ReadFull(stream, (int)CMPPUtil.ReadUInt32(length, 0), 4, length);
                }
                catch (Exception ex)
                {
                    // A socket that Connect has replaced, or that StopReceive closed, is no error.
                    lock (_sendLock)
                    {
                        // continue leaves the lock normally. A stop, or a socket that has already
                        // been replaced, is treated as an expected failure and not reported.
                        if (_stop || stream != _stream) continue;
                        CloseSocket();
                    }
                    _isConnected = false;
                    OnError("接收数据错误：" + ex.Message);
                    continue;
                }
                // Only complete packets are queued, so the consumer never sees a partial packet.
                lock (((System.Collections.ICollection)_receiveQueue).SyncRoot)
                {
                    _receiveQueue.Enqueue(packet);
                }
                // NewItemEvent is set after the lock is released, so the woken consumer can take
                // the queue lock immediately.
                _syncEvents.NewItemEvent.Set();
            }
            OnMsg("CMPP接收线程已停止");
            OnThreadState(ThreadState.Stopped);
        }

        /// <summary>
        /// 读满length字节，前offset字节取自head
        /// </summary>
        private static byte[] ReadFull(NetworkStream stream, int length, int offset, byte[] head)
        {
            // A declared length below the bytes already held (less than 4) is rejected, since it
            // cannot describe a valid packet.
            if (length < offset) throw new IOException("数据包长度错误：" + length);
            byte[] data = new byte[length];
            if (head != null) Array.Copy(head, data, offset);
            while (offset < length)
            {
                int n = stream.Read(data, offset, length - offset);
                // Read returns 0 when the peer has closed the connection, which is reported as a
                // disconnect rather than looping forever.
                if (n <= 0) throw new IOException("服务器已断开连接");
                offset += n;
            }
            return data;
        }

        /// <summary>
        /// Every caller holds _sendLock, so Send and Run never see a half-cleared socket.
        /// </summary>
        private void CloseSocket()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
            _tcpClient = null;
            _stream = null;
        }

        #endregion

        #region 线程控制

        /// <summary>
        /// 停止接收线程并关闭连接
        /// </summary>
        public void StopReceive()
        {
            // _stop is set before the socket is closed, so the read failure this causes in Run is
            // recognised as a stop and exits quietly.
            _stop = true;
            lock (_sendLock)
            {
                CloseSocket();
            }
            // A suspended thread is resumed so that it can observe _stop and end.
            if (_thread != null && (_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                _thread.Resume();
            }
            // Wakes Run if it is waiting for a stream, so it can leave its loop.
            _socketEvent.Set();
        }

        /// <summary>
        /// 退出：断开连接，结束接收线程
        /// </summary>
        public void Exit()
        {
            _isConnected = false;
            StopReceive();
        }

        public bool IsStop()
        {
            // A thread that was never created counts as stopped, as does one that has ended or is
            // being aborted.
            return _thread == null
                || (_thread.ThreadState & (ThreadState.Stopped | ThreadState.Aborted | ThreadState.AbortRequested)) != 0;
        }

        public void StopImmediately()
        {
            _stop = true;
            try
            {
                // Any exception from Abort is ignored, and Stopped is reported in every case.
                if (_thread != null) _thread.Abort();
            }
            catch (Exception ex) { }
            finally
            {
                OnThreadState(ThreadState.Stopped);
            }
        }

        public void Suspend()
        {
            try
            {
                // Threads that are already stopped or suspended are skipped, and the Suspended
                // state is reported before the thread is suspended.
                if (_thread != null && (_thread.ThreadState & (ThreadState.Stopped | ThreadState.Suspended | ThreadState.SuspendRequested)) == 0)
                {
                    OnThreadState(ThreadState.Suspended);
                    _thread.Suspend();
                }
            }
            catch (Exception ex) { }
        }

        #endregion

        #region 事件

        private void OnError(string err)
        {
            // Handlers run synchronously on the raising thread, which for receive errors is the
            // receive thread.
            if (ErrorEvent != null) ErrorEvent(err);
        }

        private void OnMsg(string msg)
        {
            if (MsgEvent != null) MsgEvent(msg);
        }

        private void OnThreadState(ThreadState state)
        {
            if (ThreadStateEvent != null) ThreadStateEvent(this, state);
        }

        #endregion
    }
}
