/*
 * Drives MotionControl against the simulated card through the Machine base. Each test calls Start
 * to run InitCard, changes inputs through Sim, and reads back outputs and pulse counts through
 * LTDMC and cardItem. The checks cover starting and closing the loop threads, the monitor's input
 * edges and positions, control-loop events, output writes, the mapping of moves to each station's
 * axes, homing, arrival checks and alarms. Positions go in as units and come back as pulses:
 * linear axes take 1000 pulses per unit, the R axes 640 pulses per 9 units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Emotion.Tests
{
    public class MotionControlTests : Machine
    {
        int Pulses(int axis)
        {
            // Reads the actual position of card 0's axis in raw pulses, so the expected values
            // below are unit values times 1000.
            return mc.cardItem.GetCurrentActPos(0, (ushort)axis);
        }

        [Fact]
        public void InitCardStartsTheMachineAndCloseStopsIt()
        {
            Start();
            Assert.True(mc.SystemInit);
            Assert.False(mc.SystemAlarmed);
            // Servo states come from the monitor thread, so this waits until the ten-entry array
            // shows the first eight axes powered.
            Assert.True(WaitFor(() => mc.ServoOn.Length == 10 && mc.ServoOn.Take(8).All(on => on)));
            Assert.False(mc.ServoOn[8] || mc.ServoOn[9]);
            Assert.True(mc.cardItem.GetOutput(0, 44) && mc.cardItem.GetOutput(0, 45));

            var old = Console.Out;
            var writer = new StringWriter();
            // The loop threads print their quit messages concurrently, so output goes through a
            // synchronized wrapper, and reads lock that wrapper, the same monitor its synchronized
            // methods take.
            var synced = TextWriter.Synchronized(writer);
            Console.SetOut(synced);
            Func<string> said = () => { lock (synced) return writer.ToString(); };
            try
            {
                mc.Close();
                Assert.True(WaitFor(() => said().Contains("MC Run Quit") && said().Contains("MC RunMoitor Quit")));
            }
            finally
            {
                // Console.Out is process-wide, so it is restored even when the wait fails.
                Console.SetOut(old);
            }
            // After Close, every servo flag the card reports (the fifteenth out value) must be
            // false, and output 44 must be off.
            mc.cardItem.checkStatus(out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out var servo, out _);
            Assert.DoesNotContain(true, servo);
            Assert.False(mc.cardItem.GetOutput(0, 44));
        }

        [Fact]
        public void MonitorShowsInputEdgesOutputsAndPositions()
        {
            Start();
            Sim.SetInput(5, true);
            // An input edge shows for one monitor cycle only, so WaitFor polls; one Cycle later
            // the level is still set but R_TRIG has cleared.
            Assert.True(WaitFor(() => mc.McInputs[5].R_TRIG));
            Assert.True(mc.McInputs[5].Status);
            Cycle();
            Assert.True(mc.McInputs[5].Status);
            Assert.False(mc.McInputs[5].R_TRIG);
            Sim.SetInput(5, false);
            Assert.True(WaitFor(() => mc.McInputs[5].F_TRIG));
            Assert.False(mc.McInputs[5].Status);

            // Level 0 switches an output on, so output 9 reads as active and its neighbour 10 does
            // not.
            mc.WriteOut(9, 0);
            mc.RunSingleAxis(Axis.左R, 45, 10);
            mc.RunSingleAxis(2, 12.345, 10);
            Cycle();
            Assert.True(mc.McOutPuts[9].Status);
            Assert.False(mc.McOutPuts[10].Status);
            // The R axis has no whole number of pulses per unit (640 per 9), so 45 is compared to
            // two decimals, while axis 2 returns 12.345 exactly.
            Assert.Equal(45, mc.AxisActualPos[8], 2);
            Assert.Equal(12.345, mc.AxisActualPos[2]);
            Assert.Equal(12.345, mc.AxisLogicPos[2]);
        }

        [Fact]
        public void ControlLoopFiresItsEvents()
        {
            int switches = 0, protects = 0, controls = 0;
            mc.System_Switch_Event = () => Interlocked.Increment(ref switches);
            mc.System_Protect_Event = () => Interlocked.Increment(ref protects);
            mc.System_Control_Event = () => Interlocked.Increment(ref controls);
            Start();
            // The switch and protect events fire as soon as the loop runs; the control event needs
            // AutoRun in Auto mode.
            Assert.True(WaitFor(() => switches > 0 && protects > 0));
            Assert.Equal(0, controls);

            mc.AutoRun();
            Assert.True(WaitFor(() => controls > 0));
            mc.AutoStop();
            Cycle();
            // Two counts taken one Cycle apart must match, which shows AutoStop halted the control
            // event; in Manul mode AutoRun must not restart it.
            int stopped = controls;
            Cycle();
            Assert.Equal(stopped, controls);

            mc.SystemCurrentMode = SystemMode.Manul;
            mc.AutoRun();
            Cycle();
            Assert.Equal(stopped, controls);
        }

        [Fact]
        public void WriteOutByNumberAndNameWithLock()
        {
            Start();
            mc.WriteOut(12, 0);
            Assert.True(mc.cardItem.GetOutput(0, 12));
            mc.WriteOut("Y13", 0);
            Assert.True(mc.cardItem.GetOutput(0, 13));

            // Switching 14 on with 15 as the paired output leaves 15 at level 1, which is off; the
            // named overload at 340 does the same to 15 when it switches 16 on.
            mc.WriteOut(14, 0, 15, true);
            Assert.Equal(1, LTDMC.dmc_read_outbit(0, 15));
            mc.WriteOut(15, 0);
            mc.WriteOut("Y16", 0, "Y15", true);
            Assert.Equal(1, LTDMC.dmc_read_outbit(0, 15));
            mc.WriteOut("Y16", 1, "Y15", true);
            // Passing level 1 for Y16 in the paired call switches Y16 off.
            Assert.Equal(1, LTDMC.dmc_read_outbit(0, 16));

            Assert.False(mc.ReadInput(7));
            // Inputs are active low, so Sim.SetInput clears the bit; ReadInput reads the card
            // directly and needs no cycle.
            Sim.SetInput(7, true);
            Assert.True(mc.ReadInput(7));
        }

        [Fact]
        public void MovesLandOnEachStationsAxes()
        {
            Start();
            // Station 0 maps 组装X to axis 0, 镜片X to axis 4 and R轴 to axis 8 (9 units give 640
            // pulses); the Z value moves no servo axis, so axis 5 stays at 0.
            mc.RunXYR(0, Point("组装X", 1, "镜片X", 2, "Z", 7, "R轴", 9));
            Assert.Equal(new[] { 1000, 2000, 640 }, new[] { Pulses(0), Pulses(4), Pulses(8) });
            Assert.Equal(0, Pulses(5));
            // Station 1 uses axes 1, 7, 3 and 9, and 18 units of R give 1280 pulses.
            mc.RunXYR(1, Point("组装X", 3, "镜片Y", 4, "镜筒Y", 5, "R轴", 18));
            Assert.Equal(new[] { 3000, 4000, 5000, 1280 }, new[] { Pulses(1), Pulses(7), Pulses(3), Pulses(9) });
            // The 右 prefix selects axis 6 even though station 0 is passed.
            mc.RunXYR(0, Point("右镜片X", 6));
            Assert.Equal(6000, Pulses(6));

            // RunXYZ takes no station and moves the axes of mc.Sta.
            mc.Sta = 1;
            mc.RunXYZ(Point("镜片X", 1.5, "镜筒X", 2.5));
            Assert.Equal(new[] { 1500, 2500 }, new[] { Pulses(6), Pulses(2) });

            mc.RunSingleAxis(Point("左组装X", 0, "右组装X", 7.5), 1);
            Assert.Equal(7500, Pulses(1));

            mc.MovePoint(0, Point("镜片Y", 3.25, "Z", 1));
            Assert.Equal(3250, Pulses(5));
            // With station 0's parameters removed, a move on station 1 must still land, giving
            // 4750 pulses on axis 7.
            MCFactory.Instance.ListStaParams[0] = null;
            mc.MovePoint(1, Point("镜片Y", 4.75));
            Assert.Equal(4750, Pulses(7));
        }

        [Fact]
        public void GoHomeThenRunXYRMaulInManul()
        {
            Start();
            mc.RunSingleAxis(Axis.右镜片Y, 3, 10);
            // GoHome must return true and put all ten axes back at 0, including the axis moved
            // just before.
            Assert.True(mc.GoHome());
            Assert.True(mc.SystemHomeComplete);
            for (int i = 0; i < 10; i++)
                Assert.Equal(0, mc.GetAxisActpos(i));

            mc.SystemCurrentMode = SystemMode.Manul;
            mc.Sta = 1;
            MCFactory.Instance.ListStaParams[0] = null;
            // In Manul mode RunXYRMaul moves station 1's axes 1, 6 and 7 and leaves axis 0 alone;
            // it works with station 0's parameters removed and a null second argument.
            mc.RunXYRMaul(Point("组装X", 12.5, "镜片X", 3.25, "Z", 9, "镜片Y", 4), null);
            Assert.Equal(new[] { 12500, 3250, 4000 }, new[] { Pulses(1), Pulses(6), Pulses(7) });
            Assert.Equal(0, Pulses(0));
        }

        [Fact]
        public void PointArriveOnTargetMovingAndOff()
        {
            Start();
            var p = Point("组装X", 2, "镜片X", 3);
            mc.RunXYR(0, p);
            // PointArrive and SingAxisArrive return 0 once each named axis is at its target and
            // stopped.
            Assert.Equal(0, mc.PointArrive(0, p));
            Assert.Equal(0, mc.SingAxisArrive(4, 3, "P"));
            Assert.True(mc.IsSingAxisArrive(4, 3, 0.1, 0, "P"));
            Assert.True(mc.XYZRArrive(new List<int> { 0, 4 }));
            Assert.False(mc.SystemAlarmed);

            // SetPos puts axis 4's two positions 0.5 unit apart (3000 and 3500 pulses); with the
            // default tolerance, the first PointArrive returns 1, raises an alarm and turns the
            // tips red.
            mc.cardItem.SetPos(0, 4, 3000, 3500);
            Assert.Equal(1, mc.PointArrive(0, p));
            Assert.True(mc.SystemAlarmed);
            Assert.Equal(Color.Red, mc.TipsForeColor);
            mc.ClearAlarm();
            Assert.Equal(1, mc.PointArrive(0, p, 0.1, 20));
            Assert.Equal(1, mc.SingAxisArrive(4, 3, "P"));
            Assert.Equal(1, mc.SingAxisArrive(4, 3, "P", 0.1, 20));
            Assert.False(mc.IsSingAxisArrive(4, 3, 0.1, 0, "P"));
            // A tolerance of 0.6 covers the 0.5 gap, so the same point arrives.
            Assert.Equal(0, mc.PointArrive(0, p, 0.6));

            Task.Run(() => { Thread.Sleep(20); mc.cardItem.SetPos(0, 4, 3000, 3000); });
            // The gap closes after about 20 ms, well inside the 2000 ms timeout, so the wait
            // returns 0.
            Assert.Equal(0, mc.SingAxisArrive(4, 3, "P", 0.1, 2000));
            mc.cardItem.SetPos(0, 0, 2000, 2500);
            mc.cardItem.SetPos(0, 4, 3000, 3500);
            Task.Run(() => { Thread.Sleep(300); mc.cardItem.SetPos(0, 4, 3000, 3000); });
            // Axis 0 is left 0.5 unit off, so even after axis 4 is corrected, the 200 ms wait ends
            // with 1.
            Assert.Equal(1, mc.PointArrive(0, p, 0.1, 200));

            // Leaves axis 0 moving in linkage mode, so arrival checks return -1 or false until
            // EmgStopAllAxis stops it and releases the blocked OnWaitSingAxisArrive thread.
            mc.RunSingleAxis(0, 0, 10, RUNMODE.LinkAge);
            Assert.Equal(-1, mc.PointArrive(0, p));
            Assert.Equal(-1, mc.SingAxisArrive(0, 2, "P"));
            Assert.False(mc.XYZRArrive());
            Assert.False(mc.AllAxisStopRun());
            var wait = new Thread(() => mc.OnWaitSingAxisArrive(0, 2));
            wait.Start();
            Assert.False(wait.Join(30));
            mc.EmgStopAllAxis(0);
            Assert.True(wait.Join(1000));
            Assert.True(mc.AllAxisStopRun());
            Assert.True(mc.XYZRArrive());
        }

        [Fact]
        public void PowerAllOffTurnsEveryServoOff()
        {
            Start();
            mc.PowerAllOff();
            Cycle();
            Assert.DoesNotContain(true, mc.ServoOn);
        }

        [Fact]
        public void AlarmsAndTips()
        {
            var alarm = new AlarmData("E1", "中", "门打开", "关门");
            // Alarms need no card. Inserting this "中" alarm makes it current, files it in history
            // under its code and sets the level to "高"; ClearAlarm drops the level to "低".
            mc.InsertAlarm(alarm);
            Assert.Same(alarm, mc.Curent_alarm);
            Assert.Equal("E1", mc.McHistoryAlarms["E1"].Code);
            Assert.True(mc.SystemAlarmed);
            Assert.Equal("高", mc.SystemAlarmLevel);
            mc.ClearAlarm();
            Assert.False(mc.SystemAlarmed);
            Assert.Equal("低", mc.SystemAlarmLevel);
            // A tip changes CurrentMCTips without setting the alarm flag.
            mc.InsertCurrentTips("提示", Color.Green);
            Assert.False(mc.SystemAlarmed);
            Assert.Equal("提示", mc.CurrentMCTips);
        }

        [Fact]
        public void WaitSigXAlarmsOnlyWhenTheInputStaysOff()
        {
            Start();
            var alarm = new AlarmData("E2", "中", "气缸未到位", "");
            // X20 is never made active, so once the 50 ms wait ends, the given alarm object
            // becomes current.
            mc.WaitSIG_X("X20", 50, alarm);
            Assert.True(WaitFor(() => mc.SystemAlarmed));
            Assert.Same(alarm, mc.Curent_alarm);

            mc.ClearAlarm();
            // X21 turns active inside its 300 ms window, so no alarm may be raised by the 400 ms
            // mark.
            mc.WaitSIG_X("X21", 300, new AlarmData("E3", "中", "x", ""));
            Sim.SetInput(21, true);
            Thread.Sleep(400);
            Assert.False(mc.SystemAlarmed);
        }
    }
}
