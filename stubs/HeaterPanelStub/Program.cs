// Stand-in for the heater panel of the feedback server 010 (not part of the product): a Modbus TCP
// master (014's ClientTCP) that polls 010's slave (its HMI) every second at 127.0.0.1:<args[0]> as
// the panel does. It writes its status coils (0 power, 1 fan: both on) and reads the channel count
// and the heat counter (holding registers 0, 1); when the counter has moved it reads the heats
// (100+), drives its heaters with them (0..100 %) and writes back the heats it drives (300+, read
// by 010 as the panel's real heats), then counts its own counter (holding register 2) up.
// Runs until killed.
using System;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using FObjBase;
using LANROTEC.Modbus;

namespace HeaterPanelStub
{
    public class Panel
    {
        ClientTCP client;
        ushort heatUpdate, currUpdate;

        /// <summary>The heats the panel drives, as last read from 010.</summary>
        public ushort[] Heats = new ushort[0];

        public Panel(IPEndPoint ep)
        {
            client = new ClientTCP(ep);
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, Poll, TimeSpan.FromSeconds(1));
        }

        void Poll()
        {
            if (client.IsConnected)
                client.Do_0F(0, new bool[] { true, true }, s => client.Do_03(0, 2, ReadCounters, null), null);
        }

        void ReadCounters(ushort[] regs, object state)
        {
            if (regs[1] == heatUpdate)
                return;
            heatUpdate = regs[1];
            client.Do_03(100, regs[0], (heats, s) =>
            {
                Heats = heats.Select(h => Math.Min(h, (ushort)100)).ToArray();
                client.Do_10(300, Heats, s2 => client.Do_10(2, new ushort[] { ++currUpdate }), null);
            }, null);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            PollModule.Current.Start();
            var panel = new Panel(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])));
            Console.WriteLine("heater panel stub: polling the feedback's Modbus slave at 127.0.0.1:" + args[0]);
            Dispatcher.Run();
            GC.KeepAlive(panel);
        }
    }
}
