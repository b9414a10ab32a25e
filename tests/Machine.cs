using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Emotion.Tests
{
    /// <summary>
    /// Does the caller's part as the machine's program would: IO maps, station params, then
    /// InitCard; Close at the end of each test.
    /// </summary>
    public abstract class Machine : IDisposable
    {
        protected readonly MotionControl mc = MotionControl.Instance;

        protected Machine()
        {
            Sim.Reset();
            mc.McInputs = new MCInputSignals();
            mc.McOutPuts = new MCOutputSignals();
            for (int i = 0; i < 64; i++)
            {
                mc.McInputs.ListInput.Add(new MCInput(i.ToString(), "X" + i, "X" + i));
                mc.McOutPuts.ListOutput.Add(new MCOutput(i.ToString(), "Y" + i, "Y" + i));
            }
            string[] lifts = { "左升降到位0", "左升降到位1", "左升降到位2", "右升降到位0", "右升降到位1", "右升降到位2" };
            for (int i = 0; i < lifts.Length; i++)
                mc.McInputs.ListInput[48 + i].Name = lifts[i];
            var left = new tagStationParams();
            left.ZParams.待机位 = 10;
            var right = new tagStationParams();
            right.ZParams.待机位 = 20;
            MCFactory.Instance.ListStaParams = new List<tagStationParams> { left, right };
            mc.Sta = 0;
            mc.SystemCurrentMode = SystemMode.Auto;
            mc.AutoStop();
            mc.ClearAlarm();
            mc.System_Switch_Event = mc.System_Protect_Event = mc.System_Control_Event = null;
            mc.VcmMotor[0].actPos = mc.VcmMotor[1].actPos = 0;
        }

        protected void Start()
        {
            mc.bClose = false;
            if (!mc.InitCard())
                throw new InvalidOperationException("InitCard failed");
            Cycle();
        }

        public void Dispose()
        {
            if (!mc.bClose)
            {
                mc.Close();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits for a few monitor cycles, so McInputs and the axis arrays show the card.
        /// </summary>
        protected static void Cycle()
        {
            Thread.Sleep(30);
        }

        /// <summary>
        /// Polls without sleeping: an input edge shows for one 5 ms monitor cycle only.
        /// </summary>
        protected static bool WaitFor(Func<bool> condition, int ms = 2000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
            }
            return true;
        }

        protected static MCPoint Point(string axis1, double x, string axis2 = null, double y = 0, string axis3 = null, double z = 0, string axis4 = null, double r = 0)
        {
            return new MCPoint(x, y, z, r, "P") { Axis1 = axis1, Axis2 = axis2, Axis3 = axis3, Axis4 = axis4 };
        }
    }
}
