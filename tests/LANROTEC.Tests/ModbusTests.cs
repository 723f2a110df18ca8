/*
 * Tests a Modbus TCP client and mapper against an in-process slave, a ServerTCP over a PLCRegister
 * bank, on loopback. Each step that touches the client, server or bank runs inside Loop.Invoke.
 * Results that arrive later are polled with Loop.WaitFor. The first test saves a PLCGroup to XML,
 * loads it back and adds each loaded variable to the mapper's plan, then checks scaled values in
 * both directions. The other tests check that a refused read does not stop the mapper, that the
 * client holds one request at a time, and how register types convert.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using LANROTEC.Modbus;
using Misc;
using Xunit;
using PLCRegister = LANROTEC.ModbusModule.PLCRegister;
using ServerTCP = LANROTEC.ModbusModule.ServerTCP;

public class ModbusTests
{
    /// <summary>
    /// Every variable gets the owner name "o". Mode is the area code string that
    /// TranslateToPLCAddressArea turns into an area.
    /// </summary>
    static PLCGroup.PLCVariable Var(string mode, int addr, string type, double scale, string name)
    {
        return new PLCGroup.PLCVariable() { Mode = mode, Addr = addr, Type = type, Scale = scale, OwnerName = "o", PropertyName = name };
    }

    /// <summary>
    /// WS.xml loaded and mapped as 002/012/020 do, against the PLC stand-in's slave: property
    /// writes reach the PLC's registers and coils, and PLC changes come back as property values.
    /// </summary>
    [Fact]
    public void MapperWritesAndReadsPropertiesThroughPlcStub()
    {
        // The port also names the temp XML file below.
        IPEndPoint ep = Loop.NewEP();
        var ws = new PLCGroup();
        ws.Devices.Add(new PLCGroup.PLCDevice() { EP = ep });
        ws.Variables.Add(Var("4", 10, "uint16", 0.5, "Flow"));
        ws.Variables.Add(Var("4", 20, "float", 1, "Weight"));
        ws.Variables.Add(Var("3", 70, "int32", 0.01, "Total"));
        ws.Variables.Add(Var("0", 3, "bool", 1, "Run"));
        ws.Variables.Add(Var("1", 12, "bool", 1, "Alarm"));
        ws.Variables.Add(Var("4", 30, "uint16", 1, "Idle"));
        // The mapping below uses the group loaded from the saved file, not ws. The file is deleted
        // as soon as it is loaded.
        string file = Path.Combine(Path.GetTempPath(), "WS" + ep.Port + ".xml");
        SaveToXmlHepler.Save(file, ws);
        var group = new PLCGroup();
        group.Load(file);
        File.Delete(file);

        // Both sizes are 65536, the count of 16-bit addresses, so every address used here fits.
        var bank = new PLCRegister(65536, 65536);
        var owner = new object();
        ModbusMapper_Client m = null;
        Loop.Invoke(() =>
        {
            // The server is not kept in a variable. It serves bank on ep's port for the rest of
            // the test.
            new ServerTCP(bank, (ushort)ep.Port);
            m = new ModbusMapper_Client(new ClientTCP(group.Devices[0].EP));
            foreach (PLCGroup.PLCVariable v in group.Variables)
                m.PlanAdd(0, m.MapDataToRegs(ModbusMapper.TranslateToPLCAddressArea(v.Mode), v.Addr,
                    ModbusMapper.TranslateToREG_TYPE(v.Type), v.Scale, owner, v.PropertyName));
            // PlanMake runs only after all the PlanAdd calls.
            m.PlanMake();
            // Writes divide by the scale: Flow has scale 0.5, so 25 reaches register 10 as 50, the
            // value the next assertion waits for.
            m.SetNameData(owner, "Flow", 25f);
            m.SetNameData(owner, "Weight", 12.5f);
            m.SetNameData(owner, "Run", true);
        });
        Assert.True(Loop.WaitFor(() => bank.GetUInt16(10) == 50 && bank.GetFloat(20) == 12.5f && bank.GetBool(3)));

        Loop.Invoke(() =>
        {
            // Reads multiply by the scale: 300 × 0.5 gives 150 for Flow, and −70000 × 0.01 gives
            // −700 for Total.
            bank.SetUInt16(10, 300);
            bank.SetInt32(70, -70000);
            bank.SetBool(12, true);
        });
        // A value not yet read from the PLC is null; a PLC value of 0 is read as 0.
        Assert.True(Loop.WaitFor(() => Equals(m.GetNameData(owner, "Flow"), 150f)
            && Equals(m.GetNameData(owner, "Total"), -700f) && Equals(m.GetNameData(owner, "Alarm"), true)
            && Equals(m.GetNameData(owner, "Idle"), 0f)));
        // The PLC side never changed Weight's register, so the mapper still reads 12.5.
        Assert.Equal(12.5f, (float)m.GetNameData(owner, "Weight"));
    }

    /// <summary>A PLC that serves no registers from address 100 on.</summary>
    class ShortBank : LANROTEC.ModbusModule.IModbusRegister
    {
        /// <summary>
        /// Bank holds 200 of each kind, so address 150 would fit in it.
        /// </summary>
        public readonly PLCRegister Bank = new PLCRegister(200, 200);
        public bool SetModbusData(LANROTEC.ModbusModule.Modbus_DataArea area, int addr, object val) { return Bank.SetModbusData(area, addr, val); }
        /// <summary>
        /// Any read at address 100 or above gets null in place of data. Writes all pass straight to
        /// Bank.
        /// </summary>
        public object GetModbusData(LANROTEC.ModbusModule.Modbus_DataArea area, int addr, int num) { return addr >= 100 ? null : Bank.GetModbusData(area, addr, num); }
    }

    /// <summary>A plan that the PLC refuses (an exception reply) does not stop the mapper's reads.</summary>
    [Fact]
    public void MapperGoesOnPastAPlanThePlcRefuses()
    {
        IPEndPoint ep = Loop.NewEP();
        var plc = new ShortBank();
        var bank = plc.Bank;
        var owner = new object();
        ModbusMapper_Client m = null;
        Loop.Invoke(() =>
        {
            new ServerTCP(plc, (ushort)ep.Port);
            m = new ModbusMapper_Client(new ClientTCP(ep));
            // Both entries are in plan 0. Flow at 10 is served, and Beyond at 150 falls in the
            // refused range.
            m.PlanAdd(0, m.MapDataToRegs(PLCAddressArea.Register, 10, REG_TYPE.UINT16, 1, owner, "Flow"));
            m.PlanAdd(0, m.MapDataToRegs(PLCAddressArea.Register, 150, REG_TYPE.UINT16, 1, owner, "Beyond"));
            m.PlanMake();
            bank.SetUInt16(10, 1);
        });
        Assert.True(Loop.WaitFor(() => Equals(m.GetNameData(owner, "Flow"), 1f)));
        Loop.Invoke(() => bank.SetUInt16(10, 2));
        // This second change shows that reads keep running after the refusal, not just that one
        // read got through.
        Assert.True(Loop.WaitFor(() => Equals(m.GetNameData(owner, "Flow"), 2f)));
    }

    /// <summary>
    /// One request at a time; an exception reply raises ErrorEvent, drops its callback and frees
    /// the slot for the next request.
    /// </summary>
    [Fact]
    public void ClientTakesOneRequestAndAnExceptionReplyFreesIt()
    {
        IPEndPoint ep = Loop.NewEP();
        ClientTCP c = null;
        var errors = new List<byte>();
        // The flag starts true and turns false only if the 200-register request's callback runs.
        bool dropped = true;
        ushort[] got = null;
        Loop.Invoke(() =>
        {
            // The bank has 8 registers, so a read of 200 from address 0 gets an exception reply.
            // That reply is function 3 with its high bit set, 0x83.
            new ServerTCP(new PLCRegister(8, 8), (ushort)ep.Port);
            c = new ClientTCP(ep);
            c.ErrorEvent += p => errors.Add(p.func);
        });
        Assert.True(Loop.WaitFor(() => c.IsConnected));
        Loop.Invoke(() =>
        {
            Assert.Equal(ModbusClient_Errno.OK, c.Do_03(0, 200, (v, s) => dropped = false, null));
            // The first request is still outstanding, so the second is turned away with
            // TOO_MUCH_TRANS.
            Assert.Equal(ModbusClient_Errno.TOO_MUCH_TRANS, c.Do_03(0, 1, (v, s) => got = v, null));
        });
        Assert.True(Loop.WaitFor(() => errors.Count == 1));
        Assert.Equal(0x83, errors[0]);
        Assert.True(dropped);
        // The error reply has freed the slot, so a new one-register read goes through.
        Loop.Invoke(() => c.Do_03(0, 1, (v, s) => got = v, null));
        Assert.True(Loop.WaitFor(() => got != null));
    }

    /// <summary>INT16 keeps its sign; a FLOAT beyond ±1e6 reads as 0.</summary>
    [Fact]
    public void RegistersConvertWithSignAndFloatLimit()
    {
        // 0xFFFB read as a signed 16-bit value is −5, and −5 × 0.1 gives −0.5.
        Assert.Equal(-0.5f, (float)RegTypeConverter.ToObject(new ushort[] { 0xFFFB }, REG_TYPE.INT16, 0.1));
        // 2e6 is encoded to registers and decoded with the same type and scale.
        Assert.Equal(0f, (float)RegTypeConverter.ToObject(RegTypeConverter.ToRegs(2e6f, REG_TYPE.FLOAT, 1), REG_TYPE.FLOAT, 1));
    }
}
