/*
 * Starts IsmgStub with the port, spid and secret, then turns each stdin line into a mo, active,
 * terminate or hold command; bad arguments return 2.
 */
using System;
using System.Text;
using System.Threading;

namespace ISMG
{
    /// <summary>
    /// mono ISMG.exe &lt;port&gt; &lt;spid&gt; &lt;secret&gt;；标准输入的命令发给最近登录的连接
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono ISMG.exe <port> <spid> <secret>");
                return 2;
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            IsmgStub stub = new IsmgStub(port, args[1], args[2], Console.Out);
            stub.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                if (w[0] == "mo" && w.Length == 4) stub.SendMo(w[1], w[2], w[3]);
                else if (line.Trim() == "active") stub.SendActiveTest();
                else if (line.Trim() == "terminate") stub.SendTerminate();
                else if (w[0] == "hold" && w.Length == 2 && int.TryParse(w[1], out stub.HoldSubmits)) stub.Print("next " + w[1] + " SUBMIT(s) not answered");
                else stub.Print("commands: mo <mobile> <dest> <text> | active | terminate | hold <n>");
            }
            // 标准输入结束后继续服务（可用</dev/null在后台运行）
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
