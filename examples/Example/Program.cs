/*
 * Exercises MotionControl end to end on the simulated card. Before InitCard it builds 64 inputs
 * X0–X63 and 64 outputs Y0–Y63, renames inputs 48 to 53 as the six lift sensors, and adds two
 * station parameter sets whose Z standby position is 10. It then initialises and homes, switches
 * to manual mode and moves the left station to the requested point. The rest works the simulated
 * card directly: it clears bits in LTDMC.InputPorts to fake active-low sensors and feeds a VCM
 * line. Finally it raises and clears an alarm and closes, printing each result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Emotion;

namespace Example
{
    /// <summary>
    /// Drives MotionControl as the machine's program would, on the simulated card:
    /// Example.exe [x] [y] moves the left station's 组装X and 镜片X to x and 镜片Y to y.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // Arguments are parsed with the invariant culture, so 12.5 means the same on any
            // locale; missing ones default to x 12.5 and y 3.25, and a value that is not a number
            // throws.
            double x = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 12.5;
            double y = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 3.25;

            var mc = MotionControl.Instance;
            mc.McInputs = new MCInputSignals();
            mc.McOutPuts = new MCOutputSignals();
            for (int i = 0; i < 64; i++)
            {
                mc.McInputs.ListInput.Add(new MCInput(i.ToString(), "X" + i, "X" + i));
                mc.McOutPuts.ListOutput.Add(new MCOutput(i.ToString(), "Y" + i, "Y" + i));
            }
            string[] lifts = { "左升降到位0", "左升降到位1", "左升降到位2", "右升降到位0", "右升降到位1", "右升降到位2" };
            for (int i = 0; i < lifts.Length; i++)
            {
                // The lift names land on inputs 48 to 53, so the left station's three sensors are
                // bits 16 to 18 of port 1 and the right station's are bits 19 to 21.
                mc.McInputs.ListInput[48 + i].Name = lifts[i];
            }
            for (int sta = 0; sta < 2; sta++)
            {
                var station = new tagStationParams();
                station.ZParams.待机位 = 10;
                MCFactory.Instance.ListStaParams.Add(station);
            }

            Console.WriteLine("InitCard: " + mc.InitCard() + ", SystemInit " + mc.SystemInit);
            Console.WriteLine("GoHome: SystemHomeComplete " + mc.GoHome());
            mc.SystemCurrentMode = SystemMode.Manul;

            var point = new MCPoint(x, x, y, 0, "示例点") { Axis1 = "组装X", Axis2 = "镜片X", Axis3 = "镜片Y" };
            mc.RunXYRMaul(point, null);
            Console.WriteLine("PointArrive: " + mc.PointArrive(0, point));
            foreach (var axis in new[] { Axis.左组装X, Axis.左镜片X, Axis.左镜片Y })
            {
                Console.WriteLine(axis + ": " + mc.GetAxisActpos((int)axis));
            }

            mc.WriteOut("Y2", 0);
            Console.WriteLine("Y2 on: " + mc.cardItem.GetOutput(0, 2));
            // 传感器: X10 有信号 (低电平)
            LTDMC.InputPorts[0, 0] &= ~(1u << 10);
            Thread.Sleep(20);
            // X10 is bit 10 of port 0, cleared just above; level 0 is the active state on this
            // card.
            Console.WriteLine("ReadInput(10): " + mc.ReadInput(10) + ", McInputs[\"X10\"].Status " + mc.McInputs["X10"].Status);

            mc.VcmMotor[0].ReceEvent("v 15000\r");
            // 左Z轴到达待机位: 左升降到位0 有信号
            LTDMC.InputPorts[0, 1] &= ~(1u << (48 - 32));
            Thread.Sleep(20);
            // Input 48, made active just above as bit 48 - 32 = 16 of port 1, is the one renamed
            // 左升降到位0.
            Console.WriteLine("Z actPos " + mc.VcmMotor[0].actPos + ", RunZ2SavePosition(0): " + mc.RunZ2SavePosition(0));

            mc.InsertAlarm(new AlarmData("E001", "高", "示例报警", "清除即可"));
            Console.WriteLine("SystemAlarmed " + mc.SystemAlarmed + ", history " + mc.McHistoryAlarms.Count);
            mc.ClearAlarm();
            Console.WriteLine("SystemAlarmed " + mc.SystemAlarmed);

            mc.Close();
        }
    }
}
