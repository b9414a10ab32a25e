/*
 * Tests LTDAssmb through the card object held by MotionControl.Instance against the simulated
 * LTDMC. Each test starts from Sim.Reset, an empty camera record and a fresh InitCard. It then
 * drives outputs, inputs, single and interpolated moves, homing, status, position setting, the
 * latch and the camera hooks. Positions go in as units and come back as pulses: one unit reads
 * 1000 pulses on the linear axes. Tests run one at a time because they share the card singleton
 * and the static simulated ports.
 */
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Emotion.Tests
{
    /// <summary>
    /// The card layer, through the LTDAssmb that MotionControl itself creates, on the simulated card.
    /// </summary>
    public class CardTests
    {
        /// <summary>
        /// Every test works on this one shared object, so state carries over between tests unless
        /// the constructor resets it.
        /// </summary>
        readonly CtrlCardBase card = MotionControl.Instance.cardItem;

        public CardTests()
        {
            Sim.Reset();
            card.dicCcData.Clear();
            Assert.Equal(0, card.InitCard("0"));
        }

        [Fact]
        public void OutputsReadBackAndInputsAreActiveLow()
        {
            // Level 0 is on, so writing 0 reads back true and writing 1 reads back false.
            Assert.True(card.WriteOutput(0, 20, 0));
            Assert.True(card.GetOutput(0, 20));
            Assert.True(card.WriteOutput(0, 20, 1));
            Assert.False(card.GetOutput(0, 20));
            Assert.True(card.OperateOutput(33, true));
            Assert.True(card.GetOutput(0, 33));
            card.OperateOutput(33, false);
            Assert.False(card.GetOutput(0, 33));

            // An untouched input sits at level 1, so mode 0 reads false until Sim.SetInput makes
            // it active.
            Assert.False(card.ReadInput(0, Input.急停, 0));
            Sim.SetInput((int)Input.急停, true);
            Assert.True(card.ReadInput(0, Input.急停, 0));
            Assert.False(card.ReadInput(0, Input.急停, 1));
            Sim.SetInput((int)Input2.启动, true, 1);
            Assert.True(card.ReadInput(1, Input2.启动, 0));
        }

        [Fact]
        public void SingleAxisMovesEndAtTargetInPulses()
        {
            card.OnMove(0, Axis.左组装X, 2, 20, 0, 12.5, RUNMODE.Sym_Absolute);
            Assert.True(card.SingleAxisArrive(0, 0));
            // 12.5 units at 1000 pulses per unit; the relative -2.25 that follows leaves 10250.
            Assert.Equal(12500, card.GetCurrentActPos(0, 0));
            card.OnMove(0, Axis.左组装X, 2, 20, 0, -2.25, RUNMODE.Sym_Relative);
            Assert.Equal(10250, card.GetCurrentActPos(0, 0));
            Assert.Equal(10250, card.GetSingAxisCurrentInf(0, Axis.左组装X));
            card.OnMove(0, Axis.左R, 2, 20, 0, 90, RUNMODE.Sym_Absolute);
            // Axis 8 has its own equivalent: 90 units become 6400 pulses.
            Assert.Equal(6400, card.GetCurrentActPos(0, 8));

            card.OnMove(0, Axis.镜筒Y, 2, 20, 0, 0, RUNMODE.LinkAge);
            Assert.False(card.SingleAxisArrive(0, 3));
            // A LinkAge jog stays undone until it is stopped, and status mode 0 reports 0 while it
            // runs.
            Assert.Equal(0, card.GetStatus(0, Axis.镜筒Y, 0));
            card.OnChangeSpeed(0, Axis.镜筒Y, 2, 30);
            card.GetCurrentInf(0, Axis.镜筒Y, out _, out _, out int speed);
            // The jog speed reads back in pulses: 30 units × 1000 = 30000.
            Assert.Equal(30000, speed);
            card.OnStop(0, Axis.镜筒Y);
            Assert.True(card.SingleAxisArrive(0, 3));
            card.OnWaitAxisStoping(0, Axis.左组装X, Axis.镜筒Y);

            card.OnMove(0, Axis.右R, 2, 20, 0, 0, RUNMODE.LinkAge);
            card.CloseCard();
            // CloseCard stops the jogging 右R too.
            Assert.True(card.SingleAxisArrive(0, 9));
        }

        [Fact]
        public void InterpolatedMovesEndAtTheirTargets()
        {
            card.OnInpMove2(0, Axis.左镜片X, Axis.左镜片Y, 3, 4, 5, 50);
            Assert.Equal(new[] { 3000, 4000 }, new[] { card.GetCurrentActPos(0, 4), card.GetCurrentActPos(0, 5) });
            card.OnInpMove2(0, Axis.左镜片X, Axis.左镜片Y, 1, -1, 5, 50, RUNMODE.Sym_Relative);
            Assert.Equal(new[] { 4000, 3000 }, new[] { card.GetCurrentActPos(0, 4), card.GetCurrentActPos(0, 5) });
            card.OnInpMove3(0, Axis.右镜片X, Axis.右镜片Y, Axis.右组装X, 1, 2, 3, 5, 50);
            // The three values go to axes 6, 7 and 1 in argument order.
            Assert.Equal(new[] { 1000, 2000, 3000 }, new[] { card.GetCurrentActPos(0, 6), card.GetCurrentActPos(0, 7), card.GetCurrentActPos(0, 1) });

            // Arcs end at their end point; the centre and radius shape only the path, which these
            // counts cannot show.
            card.OnInpCenterUnitMove(5, 5, 10, 5, 5, 50);
            Assert.Equal(new[] { 10000, 5000 }, TablePulses());
            card.OnInpRadiusUnitMove(5, 5, 0, 5, 50);
            Assert.Equal(new[] { 5000, 0 }, TablePulses());

            card.OnInpContinueUnitMoveSet(5, 50);
            card.OnInpContinueMoveLineUnit(1, 2);
            card.OnInpContinueMoveArcUnit(1, 3, 1, 4, 0, 1);
            // Queued segments move nothing: the table stays at (5000, 0) until the list starts,
            // then ends at the last target (1, 4).
            Assert.Equal(new[] { 5000, 0 }, TablePulses());
            card.OnInpContinueMoveStart();
            Assert.Equal(new[] { 1000, 4000 }, TablePulses());
            Assert.True(card.InpMoveArrive(0, 0));
            card.OnWaitInpStoping(0, 0);
        }

        [Fact]
        public void GoHomeZeroesEveryAxis()
        {
            // Axis i first goes to i + 1 units, so homing has nonzero counts to clear.
            for (int i = 0; i < 10; i++)
                card.OnMove(0, (Axis)i, 2, 20, 0, i + 1, RUNMODE.Sym_Absolute);
            Assert.True(card.Go_Home());
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(0, card.GetCurrentActPos(0, (ushort)i));
                Assert.True(card.GetSystemHomeStatus(i));
            }
        }

        [Fact]
        public void CheckStatusReportsIoPositionsAndServo()
        {
            Sim.SetInput(40, true);
            card.WriteOutput(0, 7, 0);
            card.WriteOutput(0, 7 + 32, 1);
            card.OnMove(0, Axis.镜筒X, 2, 20, 0, 3.5, RUNMODE.Sym_Absolute);
            card.OnMove(0, Axis.镜筒Y, 2, 20, 0, 0, RUNMODE.Sym_Absolute);
            card.SevOn(0, 2);
            card.SevOff(0, 3);
            card.SevOnOff(0, 4);
            card.SevOn(0, 5);
            card.SevOnOff(0, 5);

            card.checkStatus(out var x, out var y, out var moving, out var logic, out var actual, out var ls, out var asp,
                out var pel, out var nel, out var org, out var psl, out var nsl, out var alm, out var emg, out var servo, out var ez);

            // x[40] is input bit 8 of port 1, made active; y[7] was written to level 0 (on) and
            // output 39 to level 1 (off).
            Assert.True(x[40]);
            Assert.False(x[41]);
            Assert.True(y[7]);
            Assert.False(y[39]);
            Assert.Equal(3500, logic[2]);
            Assert.Equal(3500, actual[2]);
            Assert.False(moving[2]);
            // 镜筒X at 3500 pulses is off its origin, while 镜筒Y at 0 reports origin bit 4, i.e. 16.
            Assert.False(org[2]);
            Assert.True(org[3]);
            Assert.Equal(1 << 4, card.GetStatus(0, Axis.镜筒Y, 1));
            // Axes 2 to 5: SevOn gives on, SevOff off, and toggling 4 from its initial level 1
            // gives on, while SevOn then a toggle leaves 5 off.
            Assert.Equal(new[] { true, false, true, false }, servo.Skip(2).Take(4).ToArray());
            Assert.Equal(10, servo.Length);
        }

        [Fact]
        public void SetPosWritesPulsesAndMcSetPositionUnits()
        {
            Assert.True(card.SetPos(0, 6, 1234, 1230));
            Assert.Equal(1234, card.GetSingAxisCurrentInf(0, Axis.右镜片X));
            Assert.Equal(1230, card.GetCurrentActPos(0, 6));
            card.MC_SetPosition(9, 45);
            Assert.Equal(3200, card.GetSingAxisCurrentInf(0, Axis.右R));
            Assert.Equal(3200, card.GetCurrentActPos(0, 9));
        }

        [Fact]
        public void LatchTakesTheEncoderOnlyWhenItsSignalIsActive()
        {
            // With the latch signal at 1 the move still runs but the call returns -1; once the
            // signal is 0, matching logic 0, the latch returns the encoder count.
            Assert.Equal(-1, card.PosiitionLatch(2, 4.2, 0));
            Assert.Equal(4200, card.GetCurrentActPos(0, 2));
            LTDMC.LatchSignals[2] = 0;
            Assert.Equal(6100, card.PosiitionLatch(2, 6.1, 0));
        }

        [Fact]
        public void CameraHooksRecordAndMoveTheTablePair()
        {
            var before = TablePulses();
            // With no camera 0 record, an error is expected and the table must not move.
            string errors = Sim.Errors(() => card.RunCatchPartToCamPos(5, 50));
            Assert.NotEmpty(errors);
            Assert.Equal(before, TablePulses());

            card.OnInpMove2(0, Axis.镜筒X, Axis.镜筒Y, 1.5, 2.5, 5, 50);
            card.OnCCDFinish(0);
            card.OnInpMove2(0, Axis.镜筒X, Axis.镜筒Y, 7, 8, 5, 50);
            card.OnCCDFinish(1);
            Assert.Equal(1.5, card.dicCcData[0].Last().X);
            Assert.Equal(8, card.dicCcData[1].Last().Y);
            card.RunCatchPartToCamPos(5, 50);
            Assert.Equal(new[] { 1500, 2500 }, TablePulses());

            card.CalibEvent(this, new CalibEventArgs(2, 3, 4, 5));
            Assert.Equal(new[] { 16500, 10500 }, TablePulses());

            // The vacuum is first switched on (level 0), so the detach can be seen switching it
            // off.
            card.WriteOutput(1, (int)Output2.右吸嘴真空, 0);
            Assert.True(card.OnDetachPartOnce(Station.右工位));
            Assert.False(card.GetOutput(1, (int)Output2.右吸嘴真空));

            // StopRun must both set the flag and end this jog on axis 4.
            card.OnMove(0, Axis.左镜片X, 2, 20, 0, 0, RUNMODE.LinkAge);
            card.StopRun();
            Assert.True(card.StopRunFlag);
            Assert.True(card.SingleAxisArrive(0, 4));
            card.Run();
            Assert.False(card.StopRunFlag);
        }

        int[] TablePulses()
        {
            // Encoder counts of axes 2 and 3, the 镜筒X/镜筒Y pair that the arcs, continuous lists and
            // camera hooks drive.
            return new[] { card.GetCurrentActPos(0, 2), card.GetCurrentActPos(0, 3) };
        }
    }
}
