// Stand-in for the PLC of the winder, IBC and weigher servers (not part of the product): a Modbus
// TCP slave on the port given as args[0] (reach it at 127.0.0.1:<port>; 015's ServerTCP binds all
// addresses). It answers FC01/03/05/06/0F/10, as 014's ClientTCP reads and writes, from a
// zero-filled bank of 65536 coils and 65536 holding registers that keeps what is written.
// Runs until killed.
using System.Windows.Threading;
using FObjBase;
using LANROTEC.ModbusModule;

static class Program
{
    static void Main(string[] args)
    {
        PollModule.Current.Start();
        var server = new ServerTCP(new PLCRegister(65536, 65536), ushort.Parse(args[0]));
        System.Console.WriteLine("PLC stub: Modbus TCP slave on port " + args[0]);
        Dispatcher.Run();
    }
}
