/*
 * Declares event payload types and an abstract base for a motion control card, which concrete card
 * classes fill in with I/O, axis motion, interpolation, homing, servo and status operations. The
 * base also holds state that every subclass shares: a static slot for the current card instance,
 * mirror arrays for inputs and outputs, per-axis travel limits, a stop flag, and a dictionary of
 * points grouped by camera index. Points are added to that dictionary under a private lock.
 */
using System;
using System.Collections.Generic;

namespace Emotion
{
    /// <summary>
    /// Event payload pairing a Station with an integer; both fields are readonly and are set once
    /// by the constructor.
    /// </summary>
    public class CardEventArgs : EventArgs
    {
        public readonly Station station;
        public readonly int num;

        public CardEventArgs(Station parStation, int parNum)
        {
            station = parStation;
            num = parNum;
        }
    }
    /// <summary>
    /// Carries four readonly integers: a row and column, plus a row gap and column gap. It has the
    /// same signature as the argument taken by the abstract CalibEvent handler.
    /// </summary>
    public class CalibEventArgs : EventArgs
    {
        public readonly int row;
        public readonly int col;
        public readonly int gapRow;
        public readonly int gapCol;
        public CalibEventArgs(int r, int c, int gr, int gc)
        {
            row = r;
            col = c;
            gapRow = gr;
            gapCol = gc;
        }
    }
    /// <summary>
    /// Pairs a camera index with an MCPoint offset. Unlike the event argument classes, its fields
    /// are public and can be changed after construction.
    /// </summary>
    public class CCData
    {
        public int cameraIndex;
        public MCPoint offsetpos;

        public CCData(int idx, MCPoint p)
        {
            cameraIndex = idx;
            offsetpos = p;
        }
    }
    /// <summary>
    /// Subclasses supply the card-specific behaviour. The static, I/O-array, distance-limit and
    /// camera-point members below are implemented here and shared by all of them.
    /// </summary>
    public abstract class CtrlCardBase
    {
        //单列使用，减少程序初始化
        private static CtrlCardBase cardItem;

        /// <summary>
        ///  实例化控制卡
        /// </summary>
        public abstract CtrlCardBase GetInstance();
        public abstract int InitCard(string filename);
        public abstract bool UnInitCard();//停止控制卡工作，并且关闭控制卡
        public abstract void CloseCard();
        public abstract bool ReadInput(int cardNo, Input num, int mode);
        public abstract bool ReadInput(int cardNo, Input2 num, int mode);
        public abstract bool ReadInput(int cardNo, int num, int mode);
        public abstract bool WriteOutput(int cardNo, int num, int val);
        public abstract bool OperateOutput(int Adress, bool b_On);
        public abstract bool GetOutput(int cardNo, int num);
        public abstract int GetCurrentInf(int cardNo, Axis axis, out int LogPos, out int ActPos, out int Speed);
        public abstract int GetSingAxisCurrentInf(int cardNo, Axis axis);
        public abstract int GetStatus(int cardNo, Axis axis, int mode);
        public abstract void OnChangeSpeed(int cardNo, Axis axis, double startV, double speed, double taccdec = 0.2);
        public abstract int GetCurrentActPos(ushort cardNo, ushort axis);
        //单轴移动
        public abstract void OnMove(int cardNo, Axis axis, double startV, double speed, int add, double pulse,
                         RUNMODE runmode, double tacc = 0.1, double decc = 0.1,
                           double vacc = 0.1, int dir = 1);
        //等待轴停稳
        public abstract void OnWaitAxisStoping(int cardNo,
                                       Axis axis1, Axis axis2 = Axis.IDLE,
                                     Axis axis3 = Axis.IDLE, Axis axis4 = Axis.IDLE, Axis axis5 = Axis.IDLE, Axis axis6 = Axis.IDLE);
        public abstract void OnWaitOneAxisStoping(int cardNo, Axis axis);
        //两轴直线插补
        public abstract void OnInpMove2(int cardNo, Axis axis1, Axis axis2,
            double pluse1, double pluse2, double lspd, double hspd,
            RUNMODE runmode = RUNMODE.Sym_Absolute, double tacc = 0.1);

        public abstract void OnInpMove3(int cardNo, Axis axis1, Axis axis2, Axis axis3, double pluse1, double pluse2,
         double pluse3, double lspd, double hspd, RUNMODE runmode = RUNMODE.Sym_Absolute, double tacc = 0.1);


        //两轴整圆插补运动，与圆的顺逆 运动方向有关
        public abstract void OnInpCenterUnitMove(double cen1, double cen2,
        double pos1, double pos2, double lspd,
        double hspd, ushort arc_dir = 1, int circle = 0, ushort posi_mode = 1);
        public abstract void OnInpRadiusUnitMove(double radius, double pos1,
               double pos2, double lspd,
         double hspd, ushort arc_dir = 1, int circle = 0, ushort posi_mode = 1);
        public abstract bool SetPos(ushort Cardno, int Axis, double SetLogicPulsePos, double SetActualPulsePos);
        public abstract bool checkStatus(out bool[] sigX, out bool[] sigY, out bool[] axesIsMoving,
        out double[] axesLogicPos, out double[] axesActualPos,
         out double[] axesLogicSpeed, out double[] axesActualSpeed,
        out bool[] PositiveHardLimit, out bool[] NegativeHardLimit, out bool[] OGR, out bool[] PositiveSoftLimit, out bool[] NegativeSoftLimit, out bool[] Alarm, out bool[] EMG, out bool[] ServoOn, out bool[] EZ);
        public abstract bool home(int Axis, double HighSpeed, double LowSpeed, double vel, int HomeMode, int HomeDirectionPositive);
        public abstract bool GetSystemHomeStatus(int axis);

        public abstract bool SingleAxisArrive(ushort cardNo, ushort axis);
        public abstract bool InpMoveArrive(ushort cardNo, ushort crd);
        public abstract void MC_SetPosition(int Axis, double Pos);
        public abstract int PosiitionLatch(ushort Myaxis, double pos, ushort Myltc_logic = 0);
        public abstract void OnWaitInpStoping(int cardNo, int axis);
        public abstract void SevOn(int cardNo, int axis);
        public abstract void SevOff(int cardNo, int axis);
        public abstract void SevOnOff(int cardNo, int axis);
        public abstract void ERCOnoff(ushort axis, ushort sel);
        public abstract void OnStop(int cardNo, Axis axis, int stopMode = 0);
        public abstract bool Go_Home();
        public abstract void Run();
        public abstract void StopRun();
        public abstract void RunCatchPartToCamPos(int lspd, int hspd);
        public abstract void CalibEvent(object sender, CalibEventArgs e);

        public abstract bool OnDetachPartOnce(Station station);
        public abstract void OnCCDFinish(int ccdIndex);
        /// <summary>
        /// Virtual, so a subclass can override it. The default simply reads and writes the private
        /// bStopRun field, which starts as false.
        /// </summary>
        public virtual bool StopRunFlag
        {
            get
            {
                return bStopRun;
            }
            set
            {
                bStopRun = value;
            }
        } 


        /// <summary>
        /// A single static slot shared by every subclass. Nothing in this class assigns it, so it
        /// stays null until a caller sets it.
        /// </summary>
        public static CtrlCardBase CtrlCardItem
        {
            get { return cardItem; }
            set { cardItem = value; }
        }
        /// <summary>
        /// Fixed at 100 entries each, so any input or output number used as an index must be
        /// between 0 and 99.
        /// </summary>
        public bool[] InputArr = new bool[100];
        public bool[] OutputArr = new bool[100];
        /// <summary>
        /// Indexed per axis with 20 slots, so an axis index must be between 0 and 19. Entries that
        /// SetMaxDistance does not overwrite stay at 0.
        /// </summary>
        public double[] PositiveMaxDist = new double[20];
        public double[] NegativeMaxDist = new double[20];
        /// <summary>
        /// The copy length comes from Maxdist1 alone. Maxdist2 must be at least as long as
        /// Maxdist1, and neither may exceed 20 entries, or an IndexOutOfRangeException is thrown.
        /// For example, passing two 3-element arrays fills indexes 0 to 2 of both limit arrays and
        /// leaves the rest as they were.
        /// </summary>
        public void SetMaxDistance(double[] Maxdist1, double[] Maxdist2)
        {
            for (int i = 0; i < Maxdist1.Length; i++)
            {
                PositiveMaxDist[i] = Maxdist1[i];
                NegativeMaxDist[i] = Maxdist2[i];
            }
        }

        private bool bStopRun = false;
        /// <summary>
        /// Maps a camera index to its points in the order they arrived. The dictionary is public,
        /// so only additions made through OnSetPos go through ccDataLock.
        /// </summary>
        public Dictionary<int, List<MCPoint>> dicCcData = new Dictionary<int, List<MCPoint>>();
        private object ccDataLock = new object();
        /// <summary>
        /// Creates a list the first time an index is seen, and appends on later calls; repeated
        /// points are kept, not replaced. For example, calls with (0,a), (0,b) and (1,c) leave
        /// {0:[a,b], 1:[c]}.
        /// </summary>
        public void OnSetPos(int ccdIndex, MCPoint pos)
        { 
            lock (ccDataLock)
            {
                if (!dicCcData.ContainsKey(ccdIndex))
                { 
                    List<MCPoint> p = new List<MCPoint>();
                    p.Add(pos);
                    dicCcData.Add(ccdIndex, p);   
                }
                else
                { 
                    dicCcData[ccdIndex].Add(pos);
                }
               
            }
        }

        /// <summary>
        /// Along with the three declarations that follow, forms the card's continuous-interpolation
        /// interface: speed setup, line and arc segments, and start.
        /// </summary>
        public abstract void OnInpContinueUnitMoveSet(double lspd, double hspd );
        public abstract void OnInpContinueMoveLineUnit(double tartgetPos1, double tartgetPos2, ushort Myposi_mode = 1);
        public abstract void OnInpContinueMoveArcUnit(double cen1, double cen2,
                                            double tartgetPos1, double tartgetPos2, int circles,ushort arc_dir);
        public abstract void OnInpContinueMoveStart();
    }
}
