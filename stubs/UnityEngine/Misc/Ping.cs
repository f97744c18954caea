// Part of the engine stand-in: UnityEngine.Ping. A loopback address is pinged for real in the
// background (System.Net.NetworkInformation.Ping; 0 ms if ICMP is not allowed); any other address
// is answered at once as unreachable (isDone, time -1), so no packet leaves the machine.
using System;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool done;
        volatile int milliseconds = -1;

        public Ping(string address)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address ?? "", out ip) || !IPAddress.IsLoopback(ip)) {
                done = true;
                return;
            }
            Task.Run(() => {
                try {
                    using (var ping = new System.Net.NetworkInformation.Ping()) {
                        var reply = ping.Send(ip, 1000);
                        milliseconds = reply.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)reply.RoundtripTime : 0;
                    }
                } catch (Exception) {
                    milliseconds = 0;
                }
                done = true;
            });
        }

        public bool isDone {
            get { return done; }
        }

        public int time {
            get { return done ? milliseconds : -1; }
        }

        public void DestroyPing()
        {
        }
    }
}
