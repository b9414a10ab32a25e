/*
 * Exercises MotionControl's VCMotor objects. The checks cover turning serial replies into a
 * position and a write confirmation, the code bits each Run writes on outputs, and decoding three
 * lift inputs into arrival at each target. They also cover RunZ2SavePosition, Z_Arrive for each
 * station, and the state when no serial device is present. The Machine base sets station 0's
 * standby to 10 and station 1's to 20. The left motor uses outputs 32-37 and inputs 48-50, the
 * right motor outputs 38-43 and inputs 51-53.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Emotion.Tests
{
    public class VCMotorTests : Machine
    {
        VCMotor Left { get { return mc.VcmMotor[0]; } }

        /// <summary>
        /// Sets three consecutive lift inputs, lowest code bit first, then waits one cycle so
        /// Arrive sees them.
        /// </summary>
        void SetLiftCode(int first, bool b0, bool b1, bool b2)
        {
            Sim.SetInput(first, b0);
            Sim.SetInput(first + 1, b1);
            Sim.SetInput(first + 2, b2);
            Cycle();
        }

        [Fact]
        public void RepliesSetPositionAndWriteConfirmation()
        {
            Start();
            Left.ReceEvent("v 12345.6\r");
            // "v" replies are in thousandths and are rounded to three decimals: 12345.6 becomes
            // 12.3456, then 12.346.
            Assert.Equal(12.346, Left.actPos);
            Left.ReceEvent("ok\r");
            Assert.Equal(12.346, Left.actPos);
            Assert.False(Left.IsWriteDataOK);
            // An "r" reply confirms a write only when it matches station 0's standby of 10, that
            // is 10000; 9999 does not.
            Left.ReceEvent("r 9999\r");
            Assert.False(Left.IsWriteDataOK);
            Left.ReceEvent("r 10000\r");
            Assert.True(Left.IsWriteDataOK);

            // A reply split across two calls is joined up to the carriage return, so 13000 gives
            // 13.0.
            Left.ReceEvent("v 13");
            Left.ReceEvent("000\r");
            Assert.Equal(13.0, Left.actPos);
            MCFactory.Instance.ListStaParams[0].ZParams.待机位 = 1.005;
            Left.IsWriteDataOK = false;
            // With the standby set to 1.005, a reply of 1004 counts as a match.
            Left.ReceEvent("r 1004\r");
            Assert.True(Left.IsWriteDataOK);
        }

        [Fact]
        public void RunWritesTheCodeBitsAndStrobe()
        {
            Start();
            Left.Run(ZPOS.取料位1);
            // These are raw output levels, where 0 means on.
            Assert.Equal(new short[] { 1, 0, 0, 0, 0, 0 }, Levels(32));
            Left.Run(ZPOS.抛料位);
            Assert.Equal(new short[] { 1, 1, 0, 1, 0, 0 }, Levels(32));
            mc.VcmMotor[1].Run(ZPOS.标定放回取料位);
            Assert.Equal(new short[] { 0, 0, 0, 0, 1, 0 }, Levels(38));
            Left.Stop();
            // Stop leaves bit 37 at level 1 and bit 43 at level 0.
            Assert.Equal(1, LTDMC.dmc_read_outbit(0, 37));
            Assert.Equal(0, LTDMC.dmc_read_outbit(0, 43));
        }

        short[] Levels(int first)
        {
            var levels = new short[6];
            for (int i = 0; i < 6; i++)
                levels[i] = LTDMC.dmc_read_outbit(0, (ushort)(first + i));
            return levels;
        }

        [Fact]
        public void ArriveMapsTheLiftInputsForEachTarget()
        {
            // Gives the lift code each target expects; -1 marks targets that never count as
            // arrived.
            var codes = new Dictionary<ZPOS, int>
            {
                { ZPOS.回零, 7 }, { ZPOS.待机位, 1 }, { ZPOS.取料位1, 2 }, { ZPOS.标定取料位, 3 },
                { ZPOS.组装位, 4 }, { ZPOS.标定下相机位, 5 }, { ZPOS.抛料位, 3 }, { ZPOS.标定组装位, 4 },
                { ZPOS.标定取回位, 4 }, { ZPOS.标定放回取料位, 6 }, { ZPOS.产品组装位到待机位, 1 },
                { ZPOS.连续向上, -1 }, { ZPOS.连续向下, -1 }, { ZPOS.NONE, -1 },
            };
            Start();
            for (int code = 0; code < 8; code++)
            {
                SetLiftCode(48, (code & 1) != 0, (code & 2) != 0, (code & 4) != 0);
                foreach (var target in codes)
                    Assert.True(target.Value == code == Left.Arrive(target.Key), target.Key + " at code " + code);
            }
            SetLiftCode(48, false, false, false);
            SetLiftCode(51, false, true, false);
            // Code 2 on inputs 51-53 means 取料位1 for the right motor only, while the left motor
            // still reads code 0.
            Assert.True(mc.VcmMotor[1].Arrive(ZPOS.取料位1));
            Assert.False(Left.Arrive(ZPOS.取料位1));
        }

        [Fact]
        public void RunZ2SavePositionRaisesZOnlyAboveStandby()
        {
            Start();
            LTDMC.dmc_write_outbit(0, 33, 1);
            // At actPos 0, below the standby of 10, the call returns true at once and output 33
            // keeps level 1.
            Assert.True(mc.RunZ2SavePosition(0));
            Assert.Equal(1, LTDMC.dmc_read_outbit(0, 33));

            // At 12 units, above the standby, the call blocks, drives output 33 to level 0, and
            // returns true once the lift inputs show code 1, the standby code.
            Left.ReceEvent("v 12000\r");
            bool result = false;
            var run = new Thread(() => result = mc.RunZ2SavePosition(0));
            run.Start();
            Assert.False(run.Join(50));
            Assert.Equal(0, LTDMC.dmc_read_outbit(0, 33));
            SetLiftCode(48, true, false, false);
            Assert.True(run.Join(1000));
            Assert.True(result);

            MCFactory.Instance.ListStaParams[1] = null;
            mc.AutoRun();
            // With station 1's parameters removed, the call reports an error, returns false and
            // leaves auto run stopped.
            string errors = Sim.Errors(() => Assert.False(mc.RunZ2SavePosition(1)));
            Assert.NotEmpty(errors);
            Assert.False(mc.GetAutoRun);
        }

        [Fact]
        public void ZArriveComparesTheActiveStationsPosition()
        {
            Left.ReceEvent("v 12346\r");
            mc.VcmMotor[1].ReceEvent("v 5000\r");
            // Without Start: 12.346 is accepted against 12.3 but not against 12.5; with Sta set to
            // 1, the right motor's 5.0 is compared instead.
            Assert.Equal(0, mc.Z_Arrive(12.3));
            Assert.Equal(1, mc.Z_Arrive(12.5));
            mc.Sta = 1;
            Assert.Equal(0, mc.Z_Arrive(5));
            Assert.Equal(1, mc.Z_Arrive(12.3));
        }

        [Fact]
        public void NoSerialDeviceLeavesTheLinkDown()
        {
            Start();
            // No device answers on either serial line, so both links stay disconnected and the
            // init write fails.
            Assert.False(Left.IsConnect);
            Assert.False(mc.VcmMotor[1].IsConnect);
            Assert.False(Left.WriteVcmInitData());
        }
    }
}
