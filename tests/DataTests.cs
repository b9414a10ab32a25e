/*
 * Checks the in-memory data classes without starting the card. It covers name and index lookups on
 * the signal, point, alarm, storage, timer and history collections, the MPoints list and per-axis
 * MPoint values, and both timer kinds. It also covers the camera-position and travel-limit store
 * on the shared card object, and a serial link with no device behind it. A missing-name lookup is
 * expected to return null and write to Console.Error, which Sim.Errors captures.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace Emotion.Tests
{
    public class DataTests
    {
        [Fact]
        public void LookupsFindTheFirstMatchOrNullWithANotice()
        {
            var inputs = new MCInputSignals();
            // Both inputs are named "门", so the name lookup must return the first one, the entry
            // at index 0.
            inputs.ListInput.Add(new MCInput("0", "X0", "门"));
            inputs.ListInput.Add(new MCInput("1", "X1", "门"));
            var outputs = new MCOutputSignals();
            outputs.ListOutput.Add(new MCOutput("0", "Y0", "灯"));
            var points = new MCPoints();
            points.ListPosition.Add(new MCPoint(1, 2, 3, 4, "取料"));
            var alarms = new MCAlarms();
            alarms.ListAlarm.Add(new AlarmData("E1", "高", "急停", ""));
            var storages = new MCStorageS();
            storages.ListStorage.Add(new MCStorageData("D0", "使能", "布尔型", "true"));
            storages.ListStorage.Add(new MCStorageData("D1", "速度", "浮点数", "2.5"));
            storages.ListStorage.Add(new MCStorageData("D2", "计数", "整型", "7"));
            var timers = new MCTimers();
            timers.ListTimers.Add(new MCTimer("延时"));
            var history = new MCHistoryAlarms();
            history.ListHistoryAlarm.Add(new AlarmHistory(alarms[0]));

            Assert.Same(inputs[0], inputs["门"]);
            Assert.Equal(0, inputs.GetIndex("门"));
            Assert.Same(outputs[0], outputs["灯"]);
            // A name that no entry has gives -1 from GetIndex instead of an exception.
            Assert.Equal(-1, outputs.GetIndex("风扇"));
            Assert.Equal(-1, inputs.GetIndex("风扇"));
            Assert.Same(points[0], points["取料"]);
            Assert.Same(alarms[0], alarms["急停"]);
            Assert.Same(timers[0], timers["延时"]);
            Assert.Equal("E1", history["E1"].Code);
            Assert.True(storages["使能"].BoolVal);
            Assert.Equal(2.5, storages["速度"].DoubleVal);
            Assert.Same(storages[2], storages["计数"]);
            Assert.Equal(7, storages[2].IntVal);

            // Each failed name lookup must return null and also write something to the error
            // stream; the history lookup at 52 is expected to miss silently.
            Assert.NotEmpty(Sim.Errors(() => Assert.Null(inputs["风扇"])));
            Assert.NotEmpty(Sim.Errors(() => Assert.Null(outputs["风扇"])));
            Assert.NotEmpty(Sim.Errors(() => Assert.Null(points["风扇"])));
            Assert.NotEmpty(Sim.Errors(() => Assert.Null(alarms["风扇"])));
            Assert.NotEmpty(Sim.Errors(() => Assert.Null(storages["风扇"])));
            Assert.NotEmpty(Sim.Errors(() => Assert.Null(timers["风扇"])));
            Assert.Empty(Sim.Errors(() => Assert.Null(history["E9"])));
        }

        [Fact]
        public void MPointsFindPointsAndAxes()
        {
            var point = new MPoint
            {
                Name = "待机",
                AxesNames = new List<string> { "X", "Y" },
                Positions = new List<double> { 1.5, 2.5 },
            };
            var points = new MPoints();
            points.Add(new MPoint { Name = "取料" });
            points.Add(point);
            Assert.Same(point, points[1]);
            Assert.Same(point, points["待机"]);
            // An index past the end returns null instead of throwing.
            Assert.Null(points[2]);
            Assert.Null(points["放料"]);
            var more = new List<MPoint> { new MPoint { Name = "放料" } };
            points.AddRange(more);
            // Clearing the source list after AddRange must not shrink points, so AddRange has to
            // keep its own references to the elements.
            more.Clear();
            Assert.Equal(3, points.Count);
            Assert.Same(point, points["待机"]);
            Assert.NotNull(points["放料"]);
            // An MPoint finds a value by axis name through AxesNames ("Y" is at index 1, giving
            // 2.5) or by position; an unknown axis gives -1.
            Assert.Equal(2.5, point["Y"]);
            Assert.Equal(1.5, point[0]);
            Assert.Equal(-1, point["Z"]);
            Assert.Equal(2, point.Count);
        }

        [Fact]
        public void TimersSetStatusOnceTheirTimeHasPassed()
        {
            // Both timers run for 100 ms: the MCTimer through time, the storage through its value
            // text "100" and its type "定时器".
            var timer = new MCTimer("延时") { time = 100 };
            var storage = new MCStorageData("T0", "延时", "定时器", "100");
            timer.Start();
            storage.Start();
            // After 30 ms neither timer may be done, and after a further 250 ms both must be.
            Thread.Sleep(30);
            Assert.False(timer.Status);
            Assert.False(storage.Status);
            Thread.Sleep(250);
            Assert.True(timer.Status);
            Assert.True(storage.Status);
            for (int i = 0; i < 3; i++)
            {
                // Start must clear a set Status on every call, so a finished timer can be
                // restarted.
                storage.Status = true;
                storage.Start();
                Assert.False(storage.Status);
            }
            timer.Reset();
            storage.Reset();
            Assert.False(timer.Status || storage.Status);
        }

        [Fact]
        public void CardBaseKeepsCameraPositionsAndLimits()
        {
            // cardItem belongs to the MotionControl singleton and other tests share it, so its
            // camera-position map is cleared first.
            CtrlCardBase card = MotionControl.Instance.cardItem;
            card.dicCcData.Clear();
            var a = new MCPoint(1, 1, 0, 0);
            var b = new MCPoint(2, 2, 0, 0);
            card.OnSetPos(3, a);
            card.OnSetPos(4, b);
            // OnSetPos appends to the list for its key, so key 3 ends up holding a then b, and key
            // 4 holds only b.
            card.OnSetPos(3, b);
            Assert.Equal(new[] { a, b }, card.dicCcData[3]);
            Assert.Equal(new[] { b }, card.dicCcData[4]);

            card.SetMaxDistance(new double[] { 9, 9, 9 }, new double[] { -9, -9, -9 });
            // Only indices 0 and 1 change in both arrays, even though three negative limits are
            // passed; index 2 keeps the 9 and -9 from the first call.
            card.SetMaxDistance(new double[] { 1, 2 }, new double[] { -1, -2, -3 });
            Assert.Equal(new double[] { 1, 2, 9 }, new[] { card.PositiveMaxDist[0], card.PositiveMaxDist[1], card.PositiveMaxDist[2] });
            Assert.Equal(new double[] { -1, -2, -9 }, new[] { card.NegativeMaxDist[0], card.NegativeMaxDist[1], card.NegativeMaxDist[2] });
            MCSysParams.Instance.PositiveMaxDist[5] = 300;
            // The overload without arguments copies the limits from MCSysParams.Instance onto the
            // card, here 300 at index 5.
            MotionControl.Instance.SetMaxDistance();
            Assert.Equal(300, card.PositiveMaxDist[5]);
        }

        [Fact]
        public void SerialLinkFailsQuietlyWithoutADevice()
        {
            var link = new SerialComm("COM9", 9600);
            // FindProt must list exactly the ports the system reports.
            Assert.Equal(SerialPort.GetPortNames(), link.FindProt());
            // Opening a port that isn't there returns false and reports an error instead of
            // throwing; the later Send, Wirte and Dispose calls must not throw on the closed port.
            Assert.NotEmpty(Sim.Errors(() => Assert.False(link.OpenSerialPort())));
            link.Send("g r0x17");
            link.Wirte("g r0x17\n");
            Assert.False(link.IsOpen);
            link.Dispose();
            Assert.False(link.IsOpen);
        }
    }
}
