// Stands in for the tracking device, which is not on this machine: it serves the device protocol
// on a pseudo-terminal, answering each request from its own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Stubs
{
    public sealed class DeviceStandIn : IDisposable
    {
        private const int HeaderLength = 12;
        private const int RequestLoginListIds = 1;
        private const int CountOfLoginsInListResponse = 1;
        private const int MaxParametersPerCommand = 50;

        private readonly Dictionary<int, string> _pending = new Dictionary<int, string>();
        private FileStream _master;
        private string _keyword;
        private bool _unlocked;
        private int _simAttempts = 3;

        /// <summary>
        /// The saved configuration, which cfg_read returns.
        /// </summary>
        public Dictionary<int, string> Configuration { get; } = new Dictionary<int, string>();

        public List<string> Features { get; } = new List<string>();

        public List<ulong> LoginIds { get; } = new List<ulong>();

        public string BlueNrgVersion { get; set; } = string.Empty;

        public int UartBootStatus { get; set; }

        public string SimPin { get; set; } = "0000";

        public bool TransparentMode { get; set; }

        /// <summary>
        /// The path of the pseudo-terminal that a serial port opens.
        /// </summary>
        public string PortPath { get; private set; }

        private bool Locked => _keyword != null && !_unlocked;

        public DeviceStandIn Start()
        {
            var fd = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
                throw new IOException("No pseudo-terminal: " + Marshal.GetLastPInvokeError());

            PortPath = Marshal.PtrToStringAnsi(ptsname(fd));
            _master = new FileStream(new SafeFileHandle(fd, true), FileAccess.ReadWrite, 0);
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            _master?.Dispose();
        }

        private void Serve()
        {
            var request = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                try
                {
                    // With no serial port open on the other side, the read fails at once.
                    if (_master.Read(one, 0, 1) == 0)
                        throw new IOException();
                }
                catch (IOException)
                {
                    request.Clear();
                    Thread.Sleep(20);
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                request.Add(one[0]);
                // A byte below 32 at the start of a request begins a frame.
                if (request[0] < 32)
                {
                    if (request.Count >= HeaderLength && request.Count == HeaderLength + (request[10] << 8 | request[11]) + 2)
                    {
                        Reply(AnswerFrame(request.ToArray()));
                        request.Clear();
                    }
                }
                else if (one[0] == 13)
                {
                    Reply(Answer(Encoding.ASCII.GetString(request.ToArray(), 0, request.Count - 1)));
                    request.Clear();
                }
            }
        }

        private void Reply(byte[] reply)
        {
            if (reply == null)
                return;

            _master.Write(reply, 0, reply.Length);
            _master.Flush();
        }

        private byte[] Answer(string request)
        {
            var space = request.IndexOf(' ');
            var verb = space < 0 ? request : request.Substring(0, space);
            var argument = space < 0 ? string.Empty : request.Substring(space + 1);
            var parts = argument.Split(';');
            switch (verb)
            {
                case "cfg_connect":
                    return Text("<CFG_CONNECT>");
                case "cfg_disconnect":
                case "log_enable":
                    return null;
                case "cfg_info":
                    return Text("<CFG_INFO>FEATURES:" + string.Join(",", Features));
                case "asset_info":
                    return Text("<ASSET_INFO>BLUENRG:" + BlueNrgVersion);
                case "log_disable":
                    return Text("<LOG_DISABLE>");
                case "uart_boot_status":
                    return Text("<UART_BOOT_STATUS>" + UartBootStatus);
                case "cfg_read":
                    var entries = string.Join(";", Configuration.Select(x => x.Key + ":" + x.Value));
                    return Encoding.ASCII.GetBytes("<CFG_READ>" + entries).Concat(new byte[] { 23, 28, 20, 0, 13 }).ToArray();
                case "cfg_setparam":
                    var taken = 0;
                    foreach (var entry in parts.Where(x => !Locked && x.Contains(':')).Take(MaxParametersPerCommand))
                    {
                        var separator = entry.IndexOf(':');
                        _pending[int.Parse(entry.Substring(0, separator))] = entry.Substring(separator + 1);
                        taken++;
                    }

                    return Text("<SETPARAM_RESULT>" + taken);
                case "cfg_store":
                    if (Locked)
                        return Text("<CFG_STORE>0");

                    foreach (var entry in _pending)
                        Configuration[entry.Key] = entry.Value;
                    _pending.Clear();
                    return Text("<CFG_STORE>1");
                case "keyword_set":
                    if (!Locked && parts.Length == 2 && parts[0] == parts[1])
                    {
                        _keyword = parts[0];
                        _unlocked = true;
                    }

                    return KeywordReply();
                case "keyword_enter":
                    _unlocked |= argument == _keyword;
                    return KeywordReply();
                case "keyword_status":
                    return KeywordReply();
                case "keyword_remove":
                    if (!Locked)
                        _keyword = null;
                    return KeywordReply();
                case "sim_pin":
                    var succeeded = _simAttempts > 0 && parts.Length == 3 && parts[1] == SimPin;
                    _simAttempts = succeeded ? 3 : Math.Max(0, _simAttempts - 1);
                    if (succeeded && parts[0] == "1")
                        SimPin = parts[2];
                    return Text($"<SIM_PIN>OK:{(succeeded ? 1 : 0)};ATTEMPTS:{_simAttempts}");
                case "cfg_reboot":
                    _unlocked = false;
                    _pending.Clear();
                    return null;
                case "exit_transp":
                    var wasTransparent = TransparentMode;
                    TransparentMode = false;
                    return Text(wasTransparent ? "<EXIT_TRANSP>" : "<ERROR>");
                default:
                    return Text("<ERROR>");
            }
        }

        private byte[] KeywordReply()
        {
            return Text($"<KEYWORD>SET:{(_keyword != null ? 1 : 0)};UNLOCKED:{(Locked ? 0 : 1)}");
        }

        private static byte[] Text(string reply)
        {
            return Encoding.ASCII.GetBytes(reply + "\r");
        }

        /// <summary>
        /// Answers a frame: the header echoes the protocol and command ids, then holds the response
        /// id and data length; the data is followed by the sum of all bytes before it.
        /// </summary>
        private byte[] AnswerFrame(byte[] request)
        {
            var commandId = request[4] << 24 | request[5] << 16 | request[6] << 8 | request[7];
            var sum = request[^2] << 8 | request[^1];
            if (commandId != RequestLoginListIds || sum != request.Take(request.Length - 2).Sum(x => x))
                return null;

            var data = new List<byte> { (byte)(LoginIds.Count >> 8), (byte)LoginIds.Count };
            foreach (var id in LoginIds)
                data.AddRange(BitConverter.GetBytes(id).Reverse());

            var reply = request.Take(8).Concat(new[] { (byte)0, (byte)CountOfLoginsInListResponse, (byte)(data.Count >> 8), (byte)data.Count }).Concat(data).ToList();
            var replySum = reply.Sum(x => x);
            reply.Add((byte)(replySum >> 8));
            reply.Add((byte)replySum);
            return reply.ToArray();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
    }
}
