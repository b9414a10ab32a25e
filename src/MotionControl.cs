/*
 * Drives one motion card, addressed as card 0, and two Z motors on serial ports, and shares their
 * status through public fields that other code reads. InitCard names the axes, opens the card and
 * enables the servos, then sets up both Z motors. It then starts two endless threads: RunMoitor
 * and, 100 ms later, Run. RunMoitor polls the card every 5 ms into the status arrays, converts
 * pulses to millimetres and derives rising and falling edges for each input. Run keeps invoking
 * the switch, protect, control and power-pulse delegates. Move methods turn axis names into axis
 * numbers through GetAxis, and arrive checks compare encoder millimetres with the target, raising
 * red tips on a mismatch. Close sets bClose so both loops return, then switches off the servos and
 * releases the card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Drawing;
using System.Runtime.InteropServices;
using Yoga.LT.DASM;
using System.Windows.Forms;
using Yoga.Common;
using Yoga.Common.Json;


namespace Emotion
{
    /// <summary>
    /// 电机控制类
    /// </summary>
    public class MotionControl
    {
        public bool IsDJ { get; set; }

        /// <summary>
        /// 获取Tick计数，值为环境已运行的毫秒
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        private static extern int GetTickCount();

        /// <summary>
        /// Takes alarm.Level in InsertAlarm, "高" from any red tip in InsertCurrentTips, and "低"
        /// from ClearAlarm.
        /// </summary>
        public string SystemAlarmLevel { get; set; }

        /// <summary>
        /// 参数信息
        /// </summary>
        public MCSysParam SysParam;
        /// <summary>
        /// 输入 I/O 映射
        /// </summary>
        public MCInputSignals McInputs;
        /// <summary>
        /// 输出 I/O 映射
        /// </summary>
        public MCOutputSignals McOutPuts;
        /// <summary>
        /// 点位参数信息
        /// </summary>
        public MCPoints McPoints;
        public MCPoints McPoints2;
        /// <summary>
        /// 产品异常时，记录产品的位置
        /// </summary>
        public MCStorageS McStorages;
        /// <summary>
        /// 报警列表
        /// </summary>
        public MCAlarms McAlarms;

        /// <summary>
        /// 历史报警
        /// </summary>
        public MCHistoryAlarms McHistoryAlarms;

        /// <summary>
        /// 当前报警
        /// </summary>
        public AlarmData Curent_alarm = null;

        public bool bSoftPause
        { set; get; }
        public bool bSoftResetDown
        { set; get; }
        public bool bSoftResetUp { set; get; }
        public bool bSoftStart { set; get; }
        public bool bSoftStop { set; get; }
        /// <summary>
        /// Set by Close; Run and RunMoitor test it on every pass and return once it is true.
        /// </summary>
        public bool bClose { set; get; }



        /// <summary>
        /// Created on the first read of Instance; the constructor is public, so other instances
        /// with their own state can still be built.
        /// </summary>
        private static MotionControl _instance = null;  //使用静态变量保存类的唯一实例

        #region 给界面显示用的

        /// <summary>
        /// 控制信息提示语
        /// </summary>
        public string CurrentMCTips = "";

        /// <summary>
        /// Paired with CurrentMCTips; setting it to Color.Red through InsertCurrentTips also marks
        /// the system as alarmed.
        /// </summary>
        public Color TipsForeColor;

        #endregion

        /// <summary>
        /// Read-only view of bAutoRun, which only AutoRun and AutoStop change.
        /// </summary>
        public bool GetAutoRun
        {
            get { return bAutoRun; }
        }


        /// <summary>
        /// 系统的运行状态
        /// </summary>
        public SystemStatus SystemStatus { get; set; }

        /// <summary>
        /// The first read builds the instance with the parameterless constructor, which also binds
        /// cardItem to LTDAssmb.Instance.
        /// </summary>
        public static MotionControl Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MotionControl();
                }
                return _instance;
            }
        }

        //自动运行的线程控制
        public void AutoRun()
        {
            // Run fires System_Control_Event only while this flag is set and SystemCurrentMode is
            // Auto.
            bAutoRun = true;
        }
        /// <summary>
        /// Also called by RunZ2SavePosition when station parameters are missing, and by RunXYRMaul
        /// when the operator switches to manual.
        /// </summary>
        public void AutoStop()
        {
            bAutoRun = false;
        }

        /// <summary>
        /// Every card call in this class goes through this object, with 0 as the card number
        /// wherever a card number is passed.
        /// </summary>
        public CtrlCardBase cardItem = null;

        /// <summary>
        /// Sets the loop bounds for SevONAll (AxisNum - 2, so axes 0 to 7 with the default 10),
        /// EmgStopAllAxis, PowerAllOff and AllAxisStopRun.
        /// </summary>
        public int AxisNum { get; set; } = 10;

        public int DSPEED = 2000;
        /// <summary>
        /// RunXYRMaul moves each axis at a ratio of 2 * SpeedRate, which is 20 with the default.
        /// </summary>
        public double SpeedRate { get; set; } = 10;
        public double D_Speed = 0.001;
        public int MM2PluseX = 1000;
        public int MM2PluseY = 1000;
        public int MM2PluseZ = 1000;
        public double MM2PluseR = 71.111;

        /// <summary>
        /// Pulses per millimetre for each axis number. Card counts are divided by this to get
        /// millimetres: 5000 pulses on axis 0 give 5000 / 1000 = 5 mm. Indices 8 and 9, which
        /// GetAxis maps to the R axes, use 71.111. The array has ten entries, so any axis index
        /// used with it must be below 10.
        /// </summary>
        public double[] MM2Pluse = new double[] {
             1000,1000,1000,1000,1000,1000,1000,1000,
             71.111,71.111
        };

        public double[] PosDeviation = new double[] {
            0.005, 0.005, 0.005   ,0.005   ,0.005   ,0.005   ,0.005   ,0.005   , 0.005 ,0.005
        };

        /// <summary>
        /// These first arrays are replaced on each poll by the arrays that checkStatus hands back.
        /// SIG_X feeds McInputs and SIG_Y feeds McOutPuts.
        /// </summary>
        public bool[] SIG_X = new bool[100];
        public bool[] SIG_Y = new bool[100];

        /// <summary>
        ///  轴运动状态
        /// </summary>
        public bool[] AxisIsMoving = new bool[20];
        /// <summary>
        /// 轴小逻辑正值
        /// </summary>
        public double[] AxisLogicPos = new double[20];
        /// <summary>
        /// 轴编码器正值
        /// </summary>
        public double[] AxisActualPos = new double[20];
        /// <summary>
        /// 轴逻辑速度，单位脉冲/毫秒
        /// </summary>
        public double[] AxisLogicSpeed = new double[20];
        /// <summary>
        ///  轴编码器速度，单位脉冲/毫秒
        /// </summary>
        public double[] AxisActualSpeed = new double[20];

        /// <summary>
        /// 轴正硬限位
        /// </summary>
        public bool[] PositiveHardLimit = new bool[100];
        /// <summary>
        /// 轴负硬限位
        /// </summary>
        public bool[] NegativeHardLimit = new bool[100];
        /// <summary>
        /// 轴原点感应
        /// </summary>
        public bool[] OGR = new bool[100];
        /// <summary>
        /// 轴正软限位
        /// </summary>
        public bool[] PositiveSoftLimit = new bool[100];
        /// <summary>
        /// 轴负软限位
        /// </summary>
        public bool[] NegativeSoftLimit = new bool[100];
        /// <summary>
        /// 轴驱动器报警状态
        /// </summary>
        public bool[] Alarm = new bool[100];
        /// <summary>
        /// 轴紧急停止
        /// </summary>
        public bool[] EMG = new bool[100];
        /// <summary>
        /// 伺服驱动器是否使能
        /// </summary>
        public bool[] ServoOn = new bool[100];
        /// <summary>
        /// 伺服驱动器到位状态
        /// </summary>
        public bool[] EZ = new bool[100];

        /// <summary>
        /// 告知UI刷新的数据1
        /// </summary>
        public bool SystemInit { get; set; } = false;
        /// <summary>
        /// Set by InsertAlarm and by red tips, cleared by ClearAlarm.
        /// </summary>
        public bool SystemAlarmed { get; set; } = false;
        public bool SystemHoming { get; set; } = false;
        /// <summary>
        /// Set only from GoHome's result; RunXYRMaul refuses to move while it is false.
        /// </summary>
        public bool SystemHomeComplete { get; set; } = false;

        /// <summary>
        /// Run fires the control event only in Auto, and RunXYRMaul refuses manual moves in Auto.
        /// </summary>
        public SystemMode SystemCurrentMode { get; set; } = SystemMode.Auto;

        /// <summary>
        /// 系统的工作状态
        /// </summary>
        public bool IsStaLetf = true;
        /// <summary>
        /// 启动装配Z轴电机
        /// </summary>
        public VCMotor[] VcmMotor = new VCMotor[2] { new VCMotor(), new VCMotor() };
        /// <summary>
        /// Station index (0 left, 1 right) used by Z_Arrive, RunXYRMaul and RunXYZ to pick a
        /// VcmMotor entry and the left or right axis numbers in GetAxis.
        /// </summary>
        public int Sta = 0;

        private bool bAutoRun = false;

        /// <summary>
        /// Run invokes these delegates. The switch and protect events need SystemInit; the control
        /// event also needs bAutoRun and Auto mode; the two power-pulse events fire on every pass,
        /// whether or not the system is initialized.
        /// </summary>
        public Action System_Control_Event;
        public Action System_PowerOffPulse_Event;
        public Action System_PowerOnPulse_Event;
        /// <summary>
        /// 系统的 开关监测
        /// </summary>
        public Action System_Protect_Event;
        public Action System_Switch_Event;

        /// <summary>
        /// 轴编号对应的轴名
        /// </summary>
        public string[] AxisNames = new string[20];

        /// <summary>
        /// 当前点位
        /// </summary>
        public Dictionary<string, MCPoints> dicMcPoints = new Dictionary<string, MCPoints>();
        public Dictionary<string, MCStorageS> dicMcStorages = new Dictionary<string, MCStorageS>();

        /// <summary>
        /// SysParam, McInputs, McOutPuts, McAlarms and McHistoryAlarms are not assigned here.
        /// RunMoitor reads McInputs and McOutPuts and the named WriteOut uses McOutPuts, so those
        /// must be set before InitCard starts the monitor thread.
        /// </summary>
        public MotionControl()
        {
            McPoints = new MCPoints();
            McStorages = new MCStorageS();

            cardItem = LTDAssmb.Instance;
        }

        /// <summary>
        /// 软件接通轴使能
        /// </summary>
        public void SevONAll()
        {
            // Enables axes 0 to AxisNum - 3 only, then writes 0 to outputs 44 and 45; UninitCard
            // writes 1 to the same outputs when shutting down.
            for (int i = 0; i < AxisNum - 2; i++)
            {
                cardItem.SevOn(0, i);
            }
            WriteOut(44, 0, 0, false);
            WriteOut(45, 0, 0, false);
        }

        //加载运动控制卡
        public bool InitCard()
        {

            // Fills AxisNames in the declaration order of Axis, so GetAxis falls back to the enum
            // position; the array has room for 20 names.
            Array arr = Enum.GetValues(typeof(Axis));
            int ax = 0;
            foreach (var item in arr)
            {
                AxisNames[ax++] = item.ToString();
            }

            // A return of 0 from the card counts as success; every later start-up step runs only
            // in that case.
            SystemInit = cardItem.InitCard("0") == 0;

            if (SystemInit)
            {
                SevONAll();
                // Left motor on COM1 with index 0, right on COM2 with index 1, both at 9600 baud;
                // a failed init write only notifies, and start-up goes on.
                VcmMotor[0].Init(this, "COM1", 9600, 0);
                VcmMotor[1].Init(this, "COM2", 9600, 1);
                if (!VcmMotor[0].WriteVcmInitData())
                {
                    Util.Notify("写入左音圈数据失败,请确认!", true);
                }
                if (!VcmMotor[1].WriteVcmInitData())
                {
                    Util.Notify("写入右音圈数据失败,请确认!", true);
                }

                VcmMotor[0].ReadVcm(4);
                System.Threading.Thread.Sleep(20);
                VcmMotor[1].ReadVcm(4);

                SetMaxDistance();

                // The monitor gets 100 ms of polling before Run starts firing events, so handlers
                // see status already read from the card. Both are foreground threads, so the
                // process keeps running until Close sets bClose.
                Thread th = new Thread(new ThreadStart(RunMoitor));
                th.Start();

                System.Threading.Thread.Sleep(100);
                Thread th2 = new Thread(new ThreadStart(Run));
                th2.Start();
            }
            return SystemInit;
        }

        /// <summary>
        /// 设置最大限位
        /// </summary>
        public void SetMaxDistance()
        {
            // Passes the positive and negative travel limits from MCSysParams.Instance straight to
            // the card.
            cardItem.SetMaxDistance(MCSysParams.Instance.PositiveMaxDist, MCSysParams.Instance.NegativeMaxDist);
        }

/// <summary>
/// 关闭运动控制卡，释放资源
/// </summary>
/// <returns></returns>
        public bool UninitCard()
        {

            // Switches off axes 0 to 7, a fixed count that does not follow AxisNum, then sets
            // outputs 44 and 45 to 1. Returns whatever the card's release call reports.
            for (int i = 0; i < 8; i++)
            {
                cardItem.SevOff(0, i);
            }
            WriteOut(44, 1, 0, false);
            WriteOut(45, 1, 0, false);
            return cardItem.UnInitCard();
        }
        public void Close()
        {
            // The flag is set before the card is released, so the polling loops stop on their next
            // pass.
            bClose = true;
            UninitCard();
        }


        /// <summary>
        /// 回原点
        /// </summary>
        /// <returns></returns>
        public bool GoHome()
        {
            // The stored flag gates RunXYRMaul, so a failed homing blocks manual moves until
            // GoHome succeeds.
            SystemHomeComplete = cardItem.Go_Home();
            return SystemHomeComplete;
        }

        //等待信号灯被激活，并超时报警
        public void WaitSIG_X(string sigx, int waitTime, AlarmData alarm)
        {
            // Returns at once. A background task checks the named input about every 1 ms and
            // raises the alarm only if the input never turns on within waitTime ms; with waitTime
            // 500 and a dead sensor, the alarm comes after roughly 500 ms. The int tick
            // subtraction stays correct across TickCount wraparound.
            Task.Run(() =>
            {
                int tm = Environment.TickCount;
                while (Environment.TickCount - tm < waitTime)
                {
                    if (McInputs[sigx].Status)
                    {
                        return;
                    }
                    Thread.Sleep(1);
                }
                InsertAlarm(alarm);
            });
        }

        /// <summary>
        /// The history list is created lazily on the first alarm. Because InsertCurrentTips is
        /// called last with Red, SystemAlarmLevel always ends as "高", whatever alarm.Level held.
        /// </summary>
        public void InsertAlarm(AlarmData alarm)
        {
            //记录当前报警
            Curent_alarm = alarm;
            Util.Notify2(alarm.AlarmMsg, Yoga.Common.LogMessageDegree.ERROR);
            if (McHistoryAlarms == null) McHistoryAlarms = new MCHistoryAlarms();
            McHistoryAlarms.ListHistoryAlarm.Add(new AlarmHistory(alarm));
            SystemAlarmLevel = alarm.Level;
            SystemAlarmed = true;
            InsertCurrentTips(alarm.AlarmMsg, Color.Red);
        }

        /// <summary>
        /// Only Color.Red changes the alarm state; any other colour just replaces the tip text and
        /// colour.
        /// </summary>
        public void InsertCurrentTips(string tip, Color color)
        {
            CurrentMCTips = tip;
            TipsForeColor = color;
            if (color == Color.Red)
            {
                SystemAlarmed = true;
                SystemAlarmLevel = "高";
            }
        }

        /// <summary>
        /// Resets only the level and the flag; Curent_alarm, the tip text and the history are left
        /// as they are.
        /// </summary>
        public void ClearAlarm()
        {
            SystemAlarmLevel = "低";
            SystemAlarmed = false;
        }

        /// <summary>
        /// 急停停止所有的轴
        /// </summary>
        /// <param name="cardNo"></param>
        public void EmgStopAllAxis(int cardNo)
        {
            // Stops axes 0 to AxisNum - 1 on card 0 with stop mode 1.
            for (int i = 0; i < AxisNum; i++)
            {
                cardItem.OnStop(0, (Axis)i, 1);
            }
        }

        //关闭所有的轴的使能-软关断
        public void PowerAllOff()
        {
            // Covers all AxisNum axes, unlike SevONAll (AxisNum - 2) and UninitCard (a fixed 8),
            // and writes no outputs.
            for (int i = 0; i < AxisNum; i++)
            {
                //关断使能轴
                cardItem.SevOff(0, i);
            }
        }

        //读取输入口状态
        public bool ReadInput(int num, int mode = 0)
        {
            // The mode value is passed through to the card unchanged.
            return cardItem.ReadInput(0, num, mode);
        }
        //设置输出口状态
        public void WriteOut(int num, int onoff, int lockunm = 0, bool isLock = false)
        {

            // The lock output is set to 1 only when isLock is true and this output is being turned
            // off; turning an output on never touches lockunm.
            cardItem.WriteOutput(0, num, onoff);
            if (isLock && onoff == 0)
            {
                //关闭时 解除置紧
                //此参数用于锁紧辅助信号，将一个对应的输出端口上的状态被强制锁紧，恢复后再松开
                cardItem.WriteOutput(0, lockunm, 1);
            }
        }


        public void WriteOut(string outputName, int onoff, string lockoutput = "", bool isLock = false)
        {
            // Same rule as the numbered overload, with both outputs looked up by name in
            // McOutPuts.
            int num = McOutPuts.GetIndex(outputName);

            cardItem.WriteOutput(0, num, onoff);
            if (isLock && onoff == 0)
            {
                //关闭时 解除置紧
                //此参数用于锁紧辅助信号，将一个对应的输出端口上的状态被强制锁紧，恢复后再松开
                num = McOutPuts.GetIndex(lockoutput);
                cardItem.WriteOutput(0, num, 1);
            }
        }

        /// <summary>
        /// Z2轴 返回到安全位置 单纯返回
        /// </summary>
        /// <returns></returns>
        public bool RunZ2SavePosition(int sta = 0)
        {
            // A missing station entry notifies, stops auto mode and returns false. Otherwise the
            // motor is left where it is when it is below the standby position or within 0.1 of it.
            // Example: standby 5.0 and actPos 4.95 returns true at once; actPos 6.0 runs to
            // standby and blocks until it arrives.
            if (MCFactory.Instance.ListStaParams[sta] != null)
            {
                var dis = MCFactory.Instance.ListStaParams[sta].ZParams.待机位 - VcmMotor[sta].actPos;
                //z轴大于安全位时不返回，不大于安全位且》0.01时返回
                if (VcmMotor[sta].actPos < MCFactory.Instance.ListStaParams[sta].ZParams.待机位 || Math.Abs(dis) < 0.1)
                {
                    return true;
                }

                //返回到安全高度
                VcmMotor[sta].Run(ZPOS.待机位);
                string stastr = sta == 0 ? "左工位" : "右工位";
                Util.Notify(stastr + "Z轴运行到待机位");
                VcmMotor[sta].OnWaitArrive(ZPOS.待机位);
            }
            else
            {
                Util.Notify("请先设定Z轴安全位", true);
                AutoStop();
               
                return false;
            }
            return true;
        }

        



        /// <summary>
        /// 轴名称转化为轴号
        /// </summary>
        /// <param name="axisname"></param>
        /// <returns></returns>
        public int GetAxis(bool isLeftSta, string axisname)
        {
            // Fixed names map to fixed axis numbers per station; for example "镜片Y" gives 5 on the
            // left station and 7 on the right. Any other name falls back to its position in
            // AxisNames, which is -1 when the name is absent.
            if (axisname.Equals("组装X")) return isLeftSta ? 0 : 1;
            if (axisname.Equals("镜筒X")) return 2;
            if (axisname.Equals("镜筒Y")) return 3;
            if (axisname.Equals("镜片X")) return isLeftSta ? 4 : 6;
            if (axisname.Equals("镜片Y")) return isLeftSta ? 5 : 7;
            if (axisname.Equals("R轴")) return isLeftSta ? 8 : 9;

            return AxisNames.ToList().IndexOf(axisname);

        }

        /// <summary>
        /// Z轴到位
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int Z_Arrive(double pos = 0)
        {
            // Uses the motor of the current Sta. Returns 0 within 0.1 of pos and 1 otherwise:
            // actPos 3.05 against 3.0 gives 0, and 3.2 gives 1.
            return Math.Abs(VcmMotor[Sta].actPos - pos) <= 0.1 ? 0 : 1;
        }

        /// <summary>
        /// 等待xyzr到达
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pos"></param>
        public void OnWaitSingAxisArrive(int axis, double pos)
        {
            // Polls the card every 1 ms with no timeout, so it blocks until the card reports this
            // axis arrived.
            while (true)
            {
                Thread.Sleep(1);
                if (cardItem.SingleAxisArrive(0, (ushort)axis))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 所有轴是否都已停止
        /// </summary>
        /// <returns></returns>
        public bool AllAxisStopRun()
        {
            // Stops at the first axis that has not arrived, so later axes are not queried.
            bool ret = true;
            for (int i = 0; i < AxisNum; i++)
            {
                if (!cardItem.SingleAxisArrive(0, (ushort)i))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }


        //-------------------------
        //一体机调试界面使用

        /// <summary>
        /// 运行单轴
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="axis"></param>
        public void RunSingleAxis(MCPoint pos, int axis)
        {
            // The same index selects both the TgpointArr entry and the axis number; the 轴号 text is
            // only checked for being non-empty.
            if (pos.TgpointArr[axis].轴号 != null && pos.TgpointArr[axis].轴号.Length > 0)
            {
                cardItem.OnMove(0, (Axis)axis, 2, pos.TgpointArr[axis].速率, 0, pos.TgpointArr[axis].位置, RUNMODE.Sym_Absolute);
            }
        }

        /// <summary>
        /// 运行单轴
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="axis"></param> 
        /// <param name="pos"></param>
        /// <param name="velratio"></param>
        public void RunSingleAxis(Axis axis, double pos, double velratio, RUNMODE mode = RUNMODE.Sym_Absolute)
        {
            // Passes 50 in the slot where the point-based overload passes 2; velratio and mode go
            // to the card unchanged.
            cardItem.OnMove(0, axis, 50, velratio, 0, pos, mode);
        }
        /// <summary>
        /// 运行单轴
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="axis"></param> 
        /// <param name="pos"></param>
        /// <param name="velratio"></param>
        public void RunSingleAxis(int axis, double pos, double velratio, RUNMODE mode = RUNMODE.Sym_Absolute)
        {
            cardItem.OnMove(0, (Axis)axis, 50, velratio, 0, pos, mode);
        }


        /// <summary>
        /// XYZR到点
        /// </summary>
        /// <param name="mcp"></param>
        ///>0 正常，<0 异常
        /// <returns>返回是否到达</returns>
        public int PointArrive(int sta, MCPoint mcp, double arriveError = 0.1, int delayTm = 0)
        {
            // pos is filled in the order axes are added to ListAxis, so pos[k] belongs to
            // ListAxis[k]; the array holds at most 10 named entries. Returns -1 when any listed
            // axis has not arrived, 0 when all are within arriveError, and 1 when any is outside
            // it. Example: target 10.0 and encoder 10150 pulses on axis 0 give 10.15, a gap of
            // 0.15 > 0.1, so with delayTm 0 the result is 1 and a red tip is shown.
            int ret = -1;
            List<int> ListAxis = new List<int>();
            double[] pos = new double[10];
            for (int i = 0; i < mcp.TgpointArr.Length; i++)
            {
                if (mcp.TgpointArr[i].轴号 != null && mcp.TgpointArr[i].轴号.Length > 0)
                {
                    ListAxis.Add(GetAxis(sta == 0, mcp.TgpointArr[i].轴号));
                    pos[ListAxis.Count - 1] = mcp.TgpointArr[i].位置;
                }
            }
            if (XYZRArrive(ListAxis))
            {
                ret = 0;
                //到位 再检验位置 如果位置有问题

                double[] d = new double[10];
                for (int i = 0; i < ListAxis.Count; i++)
                {
                    double acp = cardItem.GetCurrentActPos(0, (ushort)ListAxis[i]);
                    acp = acp / MM2Pluse[ListAxis[i]];
                    d[i] = Math.Abs(acp - pos[i]);
                    if (d[i] > arriveError)
                    {
                        //位置有出入
                        if (delayTm > 0)
                        {
                            // Re-reads the encoder without sleeping until the gap closes or
                            // delayTm ms pass; on a timeout only this axis is reported, and the
                            // loop goes on to check the next axis.
                            var tick = GetTickCount();
                            while (true)
                            {
                                acp = cardItem.GetCurrentActPos(0, (ushort)ListAxis[i]);
                                acp = acp / MM2Pluse[ListAxis[i]];
                                d[i] = Math.Abs(acp - pos[i]);
                                if (d[i] <= arriveError)
                                {
                                    //位置适配
                                    break;
                                }
                                var ticks = GetTickCount() - tick;
                                if (ticks > delayTm)
                                {
                                    ret = 1;
                                    string tips = string.Format("{0}到达点位{1}异常! 当前位置{2}/编码器{3},到位偏差{4},请确认", AxisNames[ListAxis[i]], mcp.名称, pos[i], acp, arriveError);
                                    Util.Notify(tips, true);
                                    InsertCurrentTips(tips, Color.Red);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            ret = 1;
                            string tips = string.Format("{0}到达点位{1}异常! 当前位置{2}/编码器{3},到位偏差{4},请确认", AxisNames[ListAxis[i]], mcp.名称, pos[i], acp, arriveError);
                            Util.Notify(tips, true);
                            InsertCurrentTips(tips, Color.Red);

                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 单轴到位
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsSingAxisArrive(int axis, double pos, double deviation, double delaytm, string posName)
        {
            // delaytm is truncated to whole milliseconds; only a result of exactly 0 counts as
            // arrived.
            return SingAxisArrive(axis, pos, posName, deviation, (int)delaytm) == 0;
        }

        /// <summary>
        /// 单轴到位 
        /// </summary>
        /// <param name="axis">轴号</param>
        /// <param name="pos">目标位置</param>
        /// 设置位置与到位的误差为0.1毫米
        /// <param name="arriveError">错误范围</param>
        /// <param name="delayTm">延时时间， 单位毫秒</param>
        /// <param name="posName">位置名称</param>
        /// >=0时到位停止 ，=1提示到位不成功
        /// <returns>到位后的停止时间, 异常时返回-1</returns>
        public int SingAxisArrive(int axis, double pos, string posName, double arriveError = 0.1, int delayTm = 0)
        {
            // Returns -1 when the card has not reported arrival. The first test uses >= and the
            // loop uses <=, so a gap exactly equal to arriveError enters the loop and passes on
            // its first pass, logging a time close to 0.
            int ret = -1;
            if (cardItem.SingleAxisArrive(0, (ushort)axis))
            {
                ret = 0;
                //到位 再检验位置 如果位置有问题
                double d = 0;

                var acp = GetAxisActpos(axis);
                d = Math.Abs(acp - pos);
                if (d >= arriveError)
                {
                    //位置有出入
                    if (delayTm > 0)
                    {
                        var tick = GetTickCount();
                        while (true)
                        {
                            acp = GetAxisActpos(axis);
                            d = Math.Abs(acp - pos);
                            if (d <= arriveError)
                            {
                                //位置适配
                                ret = 0;
                                var tickX = GetTickCount() - tick;
                                string tip = string.Format("{0}到位时间{1}", posName, tickX);
                                Util.Notify(tip);
                                break;
                            }
                            var ticks = GetTickCount() - tick;
                            if (ticks > delayTm)
                            {
                                ret = 1;
                                string tips = string.Format("{0}到达位置{1}异常!! 当前位置{2}/编码器{3},到位偏差{4},请确认", AxisNames[axis], posName, pos, acp, arriveError);
                                Util.Notify(tips, true);
                                InsertCurrentTips(tips, Color.Red);
                                break;
                            }
                        }
                    }
                    else
                    {
                        ret = 1;
                        string tips = string.Format("{0}到达位置{1}异常! 当前位置{2}/编码器{3},到位偏差{4},请确认", AxisNames[axis], posName, pos, acp, arriveError);
                        Util.Notify(tips, true);
                        InsertCurrentTips(tips, Color.Red);

                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same pulse-to-millimetre conversion as RunMoitor, but without rounding.
        /// </summary>
        public double GetAxisActpos(int axis)
        {
            double acp = cardItem.GetCurrentActPos(0, (ushort)axis);
            acp = acp / MM2Pluse[axis];
            return acp;
        }

        /// <summary>
        /// 运动XYR轴-一体机模式 
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="cl"></param>
        public void RunXYRMaul(MCPoint pos, Control cl)
        {
            // Requires homing to be done, and a mode other than Auto; choosing Yes in the Auto
            // prompt only switches to manual and returns, so the move must be requested again.
            if (!SystemHomeComplete)
            {
                MessageBox.Show("控制系统尚未初始化，请初始化后操作");
                return;
            }
            if (SystemCurrentMode == SystemMode.Auto)
            {
                if (DialogResult.Yes == MessageBox.Show("自动状态下不可操作,是否立即切换为手动", "提示", MessageBoxButtons.YesNo))
                {
                    AutoStop();
                    SystemCurrentMode = SystemMode.Manul;
                }
                return;
            }
            // The caller's control is disabled during the move and enabled again whether or not
            // the Z return succeeded.
            if (cl != null) cl.Enabled = false;
            // Raises the moving station's Z (Sta) before any move. If that fails, no axis moves.
            if (RunZ2SavePosition(Sta))
            {
                for (int i = 0; i < pos.TgpointArr.Length; i++)
                {
                    if (pos.TgpointArr[i].轴号 != null && pos.TgpointArr[i].轴号.Length > 0)
                    {
                        if (!pos.TgpointArr[i].轴号.Contains("Z"))
                        {
                            //取点位的轴号
                            int axis = GetAxis(Sta == 0, pos.TgpointArr[i].轴号);
                            //同时起动到点位
                            cardItem.OnMove(0, (Axis)axis, 2, 2 * SpeedRate, 0, pos.TgpointArr[i].位置, RUNMODE.Sym_Absolute);
                        }
                    }
                }
                // All moves start first so the axes travel together, then each is waited on.
                // Z-named entries were never moved, so they are skipped here too.
                for (int i = 0; i < pos.TgpointArr.Length; i++)
                {
                    if (pos.TgpointArr[i].轴号 != null && pos.TgpointArr[i].轴号.Length > 0 && !pos.TgpointArr[i].轴号.Contains("Z"))
                    {
                        int axis = GetAxis(Sta == 0, pos.TgpointArr[i].轴号);
                        //等待XYZ轴到点
                        cardItem.OnWaitOneAxisStoping(0, (Axis)axis);
                    }
                }
            }
            if (cl != null) cl.Enabled = true;
        }

        //运行--到高度-位置
        public void MovePoint(int sta, MCPoint pos)
        {
            //安全退出
            if (RunZ2SavePosition(sta))
            {
                // The XYR moves are only started; RunXYR does not wait for them to finish.
                RunXYR(sta, pos);
            }
        }
        //运行--到高度-位置
        public void RunXYR(int sta, MCPoint pos, double velRatio = 0, int mode = 0)
        {
            // Z-named entries are skipped. A positive velRatio overrides each point's own 速率 for
            // all axes.
            double incR = 2;//偏心容差 度
            double incV = 1;//  速率
            for (int i = 0; i < pos.TgpointArr.Length; i++)
            {
                if (pos.TgpointArr[i].轴号 != null && pos.TgpointArr[i].轴号.Length > 0)
                {
                    if (!pos.TgpointArr[i].轴号.Contains("Z"))
                    {
                        //取点位的轴号
                        int axis = GetAxis(sta == 0, pos.TgpointArr[i].轴号);
                        if (velRatio > 0)
                            cardItem.OnMove(0, (Axis)axis, incR, incV * velRatio, 0, pos.TgpointArr[i].位置, RUNMODE.Sym_Absolute);
                        else
                            cardItem.OnMove(0, (Axis)axis, incR, incV * pos.TgpointArr[i].速率, 0, pos.TgpointArr[i].位置, RUNMODE.Sym_Absolute);
                    }
                }
            }
        }
        
        //运行--到高度-位置
        public void RunXYZ(MCPoint pos, double velRatio = 0, int mode = 0)
        {
            // Unlike RunXYR, Z-named entries are also moved, and the station comes from the Sta
            // field instead of a parameter.
            double incR = 1;
            double incV = 1;
            for (int i = 0; i < pos.TgpointArr.Length; i++)
            {
                if (pos.TgpointArr[i].轴号 != null && pos.TgpointArr[i].轴号.Length > 0)
                {
                    //取点位的轴号
                    int axis = GetAxis(Sta == 0, pos.TgpointArr[i].轴号);
                    if (velRatio > 0)
                        cardItem.OnMove(0, (Axis)axis, incR, incV * velRatio, 0, pos.TgpointArr[i].位置, RUNMODE.Sym_Absolute);
                    else
                        cardItem.OnMove(0, (Axis)axis, incR, incV * pos.TgpointArr[i].速率, 0, pos.TgpointArr[i].位置, RUNMODE.Sym_Absolute);
                }
            }

        }

        /// <summary>
        /// 检查xyzr到位状态
        /// 返回
        /// </summary>
        /// <param name="listAxis"></param>
        /// <returns></returns>
        public bool XYZRArrive(List<int> listAxis)
        {
            // &= queries every axis without stopping early, and an empty list returns true.
            bool ret = true;
            for (int i = 0; i < listAxis.Count; i++)
            {
                ret &= cardItem.SingleAxisArrive(0, (ushort)listAxis[i]);
            }
            return ret;
        }
        /// <summary>
        /// x轴或y轴或r轴到位检查 
        /// </summary>
        /// <returns></returns>
        public bool XYZRArrive()
        {
            // Checks only axes 0 to 3 and stops at the first one that has not arrived.
            return cardItem.SingleAxisArrive(0, 0) && cardItem.SingleAxisArrive(0, 1) && cardItem.SingleAxisArrive(0, 2) && cardItem.SingleAxisArrive(0, 3);
        }

        /// <summary>
        /// 控制系统的主线程，是否报警，其它全局需要的信息监测
        /// </summary>
        public void Run()
        {
            // Each pass runs without any delay and fires the delegates one after another on this
            // thread; an exception from a handler ends the loop.
            while (true)
            {
                //保证退出软件后，这个线程能尽快退出
                if (bClose)
                {

                    Yoga.Common.Util.Notify("MC Run Quit");
                    return;
                }
                if (this.SystemInit)
                {
                    if (System_Switch_Event != null)
                        System_Switch_Event();

                    if (System_Protect_Event != null) System_Protect_Event();
                    if (System_Control_Event != null)
                    {
                        if (bAutoRun && SystemCurrentMode == SystemMode.Auto)
                        {
                            this.System_Control_Event();
                        }
                    }
                }

                if (System_PowerOffPulse_Event != null)
                    System_PowerOffPulse_Event();
                if (System_PowerOnPulse_Event != null)
                    this.System_PowerOnPulse_Event();

            }
        }

        /// <summary>
        /// 线程运行状态监测-不监控，由其它机器打印
        /// </summary>
        public void RunMoitor()
        {
            // The card is read every 5 ms, and everything below is refreshed from that single
            // read.
            while (true)
            {
                Thread.Sleep(5);
                if (bClose)
                {
                    Yoga.Common.Util.Notify("MC RunMoitor Quit");
                    return;
                }
                cardItem.checkStatus(out SIG_X, out SIG_Y, out AxisIsMoving, out AxisLogicPos, out AxisActualPos, out AxisLogicSpeed, out AxisActualSpeed,
                    out PositiveHardLimit, out NegativeHardLimit, out OGR, out PositiveSoftLimit, out NegativeSoftLimit, out Alarm, out EMG, out ServoOn, out EZ
                    );

                //针对轴，将脉冲单位换算成毫米单位
                for (int i = 0; i < AxisLogicPos.Length; i++)
                {
                    // Positions and logic speed are converted to millimetres and rounded to 3
                    // places, for example 12345 pulses on axis 0 give 12.345. AxisActualSpeed is
                    // left in pulses.
                    AxisLogicPos[i] = Math.Round(AxisLogicPos[i] / MM2Pluse[i], 3);
                    AxisActualPos[i] = Math.Round(AxisActualPos[i] / MM2Pluse[i], 3);
                    AxisLogicSpeed[i] = Math.Round(AxisLogicSpeed[i] / MM2Pluse[i], 3);
                }

                // The same index is used for McOutPuts, so it must hold at least McInputs.Count
                // entries.
                for (int i = 0; i < McInputs.Count; i++)
                {
                    McInputs[i].Status = SIG_X[i];
                   
                    // Both edge flags are cleared on each poll, so R_TRIG or F_TRIG stays true for
                    // exactly one 5 ms cycle after a change of state.
                    McInputs[i].R_TRIG = false;
                    McInputs[i].F_TRIG = false;
                    if (McInputs[i].Status)
                    {
                        if (!McInputs[i].PreStatus)
                        {
                            McInputs[i].R_TRIG = true;
                        }
                    }
                    else
                    {
                        if (McInputs[i].PreStatus)
                        {
                            McInputs[i].F_TRIG = true;
                        }
                    }

                    McInputs[i].PreStatus = McInputs[i].Status;
                    McOutPuts[i].Status = SIG_Y[i];
                }
            }
        }

    }

    class Point
    {
    }
}
