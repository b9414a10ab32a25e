/*
 * Defines the data model of the motion-control setup: IO signals, teach points, typed registers,
 * timers, alarms, station and system parameters, and two lazily created singletons, MCFactory and
 * MCSysParams, that hold lists of these collections. Each collection class wraps a BindingList (a
 * List for pressures) that its Count and List properties create on first read. Each one offers an
 * int indexer and a name indexer, and most name indexers send a not-found message to Util.Notify
 * and return null, so callers must check the result. Runtime state such as Status and edge flags
 * is marked XmlIgnore, so only configuration goes through XmlSerializer, and many members are
 * hidden from property grids with Browsable(false). MCTimer and MCStorageData count time on a pool
 * thread and raise Status when it runs out.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Yoga.Common;

namespace Emotion
{
    // 输入IO
    public class MCInput
    {
        // 注意：属性Get方法不能修改数据成员
        [BrowsableAttribute(false)]
        [XmlIgnore]
        public bool PreStatus { get; set; } = false;

        /// <summary>
        /// Live input level, excluded from XML so a saved configuration never stores it; it starts
        /// false on every new or deserialized object.
        /// </summary>
        [XmlIgnore]
        public bool Status { get; set; } = false;

        /// <summary>
        /// Number and Addr are stored as text; Name is the key MCInputSignals matches with ordinal,
        /// case-sensitive equality, and with duplicate names only the first entry in the list is
        /// found.
        /// </summary>
        public string Number { get; set; }
        public string Addr { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// R_TRIG and F_TRIG, like PreStatus, are plain flags with no logic of their own; whatever
        /// polls the input has to set them, and both start false.
        /// </summary>
        [BrowsableAttribute(false)]
        [XmlIgnore]
        public bool R_TRIG { get; set; } = false;

        [BrowsableAttribute(false)]
        [XmlIgnore]
        public bool F_TRIG { get; set; } = false;

        /// <summary>
        /// Public parameterless constructor that XmlSerializer needs to rebuild inputs from a saved
        /// configuration.
        /// </summary>
        public MCInput()
        {
        }
        public MCInput(string num, string addr, string name)
        {
            Number = num;
            Addr = addr;
            Name = name;
        }      
    }

    // 输出IO
    public class MCOutput
    {
        // 注意：属性Get方法不能修改数据成员
        [XmlIgnore]
        public bool Status { get; set; }

        /// <summary>
        /// Name is what MCOutputSignals looks up by; among equal names only the first in the list
        /// is found.
        /// </summary>
        public string Number { get; set; }
        public string Addr { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Kept for XmlSerializer, which creates each output through this constructor before
        /// setting its properties.
        /// </summary>
        public MCOutput()
        {
        }
        public MCOutput(string num, string addr, string name)
        {
            Number = num;
            Addr = addr;
            Name = name;
        }
    }
   
    // 点位数据
    public class tagMpoint
    {
        /// <summary>
        /// One axis entry as produced by MCPoint.TgpointArr: axis name, position and velocity
        /// ratio.
        /// </summary>
        public string 轴号 { get; set; }
        public double 位置 { get; set; }
        public double 速率 { get; set; }
    }

    // 点位数据
    public class MCPoint
    {
        public MCPoint()
        {
        }
        /// <summary>
        /// Copies every public setting one by one, including the velocity ratios; the copy keeps
        /// its own tgpointArr from its field initializer, so reading TgpointArr on either point
        /// never touches the other.
        /// </summary>
        public MCPoint(MCPoint mcp)
        {
            this.点位 = mcp.点位;
            this.名称 = mcp.名称;
            this.Axis1 = mcp.Axis1;
            this.Axis2 = mcp.Axis2;
            this.Axis3 = mcp.Axis3;
            this.Axis4 = mcp.Axis4;
            this.X = mcp.X;
            this.Y = mcp.Y;
            this.Z = mcp.Z;
            this.R = mcp.R;
            this.VelRatioX = mcp.VelRatioX;
            this.VelRatioY = mcp.VelRatioY;
            this.VelRatioZ = mcp.VelRatioZ;
            this.VelRatioR = mcp.VelRatioR;
        }

        /// <summary>
        /// Only the name and the four positions are set; 点位 stays "点位", the axis names stay null
        /// and each velocity ratio stays 10. For example new MCPoint(1, 2, 0, 90) gives 名称 ""
        /// rather than the default "名称".
        /// </summary>
        public MCPoint(double x, double y, double z, double r, string posname="")
        {
            名称 = posname;
            X = x;
            Y = y;
            Z = z;
            R = r;
           
        }

        // 编号
        public string 点位 { get; set; } = "点位";
        /// <summary>
        /// 名称 is the key the MCPoints name indexer searches, not 点位.
        /// </summary>
        public string 名称 { get; set; } = "名称";

        // 轴信息
        [CategoryAttribute("轴号"), DescriptionAttribute("轴号"), DisplayNameAttribute("轴号")]
        public string Axis1 { get; set; }
        /// <summary>
        /// Each position pairs with the axis name declared before it: Axis1 with X, Axis2 with Y,
        /// Axis3 with Z, Axis4 with R; Axis4 and R are hidden from the property grid but still
        /// saved to XML.
        /// </summary>
        [CategoryAttribute("位置"), DescriptionAttribute("位置"), DisplayNameAttribute("位置")]
        public double X { get; set; }
        [CategoryAttribute("轴号"), DescriptionAttribute("轴号"), DisplayNameAttribute("轴号")]
        public string Axis2 { get; set; }
        [CategoryAttribute("位置"), DescriptionAttribute("位置"), DisplayNameAttribute("位置")]
        public double Y { get; set; }
        [CategoryAttribute("轴号"), DescriptionAttribute("轴号"), DisplayNameAttribute("轴号")]
        public string Axis3 { get; set; }
        [CategoryAttribute("位置"), DescriptionAttribute("位置"), DisplayNameAttribute("位置")]
        public double Z { get; set; }
        [BrowsableAttribute(false)]
        public string Axis4 { get; set; }
        [BrowsableAttribute(false)]
        public double R { get; set; }

        // 单轴示教等操作需要一个点的轴号与位置
        [BrowsableAttribute(false)]
        [XmlIgnore]
        public tagMpoint[] TgpointArr
        {
            // Rebuilds the view on every read: the array and any null slot are created once, then
            // slot 0 gets Axis1, X and VelRatioX, slot 1 the Y set, slot 2 the Z set and slot 3
            // Axis4, R and VelRatioR. The same array object comes back each time, so edits to its
            // entries never flow back into the point and are overwritten by the next read.
            get
            {
                if (tgpointArr==null)
                    tgpointArr = new tagMpoint[4];

                // GetLength(0) is four here, so a point always exposes four axis entries even when
                // Axis4 is null.
                for (int i = 0; i < tgpointArr.GetLength(0); i++)
                    if (tgpointArr[i] == null)
                        tgpointArr[i] = new tagMpoint();

                tgpointArr[0].轴号 = this.Axis1;
                tgpointArr[0].位置 = this.X;
                tgpointArr[0].速率 = this.VelRatioX;

                tgpointArr[1].轴号 = this.Axis2;
                tgpointArr[1].位置 = this.Y;
                tgpointArr[1].速率 = this.VelRatioY;

                tgpointArr[2].轴号 = this.Axis3;
                tgpointArr[2].位置 = this.Z;
                tgpointArr[2].速率 = this.VelRatioZ;

                tgpointArr[3].轴号 = this.Axis4;
                tgpointArr[3].位置 = this.R;
                tgpointArr[3].速率 = this.VelRatioR;

                return tgpointArr;
            }
           

        }


        /// <summary>
        /// 示教, 移动 and 设置 hold space-padded caption text shown in the property grid; being
        /// XmlIgnore, they return to these defaults on every load.
        /// </summary>
        [XmlIgnore]
        public string 示教 { get; set; } = " 示教 ";

        [XmlIgnore]
        public string 移动 { get; set; } = " 移动 ";

        [XmlIgnore]
        public string 设置 { get; set; } = " 设置 ";

        /// <summary>
        /// The mm2pluse values are private and read-only, so every point has 1000.0 for each axis,
        /// and XmlSerializer, which handles only public members, never sees them.
        /// </summary>
        [BrowsableAttribute(false)]
        [XmlIgnore]
        private double mm2pluse_X { get; } = 1000.0;
        [BrowsableAttribute(false)]
        [XmlIgnore]
        private double mm2pluse_Y { get; } = 1000.0;
        [BrowsableAttribute(false)]
        [XmlIgnore]
        private double mm2pluse_Z { get; } = 1000.0;
        [BrowsableAttribute(false)]
        [XmlIgnore]
        private double mm2pluse_R { get; } = 1000.0;

        /// <summary>
        /// Velocity ratios default to 10 and are saved to XML though hidden from the grid;
        /// TgpointArr hands each one out as 速率 for its axis.
        /// </summary>
        [BrowsableAttribute(false)]
        public double VelRatioX { get; set; } = 10;
        [BrowsableAttribute(false)]
        public double VelRatioY { get; set; } = 10;
        [BrowsableAttribute(false)]
        public double VelRatioZ { get; set; } = 10;
        [BrowsableAttribute(false)]
        public double VelRatioR { get; set; } = 10;


        //----------------------------------
        [BrowsableAttribute(false)]
        private tagMpoint[]tgpointArr  = new tagMpoint[4];
    }

    // 寄存器
    public class MCStorageData
    {
        /// <summary>
        /// Runs on a pool thread and returns at once. Status turns true once TimerVal milliseconds
        /// have passed. The TickCount subtraction still gives the right elapsed time when the
        /// counter wraps past int.MaxValue. Calling Start again before the first run ends starts a
        /// second waiter, and either one can set Status. Status is cleared on the calling thread
        /// first, as MCTimer does, so a read straight after Start never sees the last run's true.
        /// </summary>
        public void Start()
        {
            Status = false;
             Task.Run(()=>
            {
                Status = false;

                int iTickStart = System.Environment.TickCount;
                // TickCount is in milliseconds and the difference is checked about once per
                // millisecond; a TimerVal of 0 or less skips the loop so Status turns true almost
                // at once, and with TimerVal 500 it turns true no earlier than 500 ms after the
                // waiter started.
                while ((System.Environment.TickCount - iTickStart) < this.TimerVal)
                {
                    System.Threading.Thread.Sleep(1);
                }
                this.Status = true;
            });
        }

        /// <summary>
        /// Clears Status only; a waiter already running from Start still sets it true once its time
        /// is up.
        /// </summary>
        public void Reset()
        {
            Status = false;
        }

        // 布尔型
        public string Address1 { set; get; }
        /// <summary>
        /// One object carries four typed slots (bool, int, double, timer), each with its own
        /// address and name; the typed constructor fills only the matching slot, and the rest stay
        /// null, false or 0.
        /// </summary>
        public string Name1 { set; get; }
        public bool BoolVal { set; get; }

        // 整型
        public string Address2 { set; get; }
        public string Name2 { set; get; }
        public int IntVal { set; get; }

        // 浮点数
        public string Address3 { set; get; }
        public string Name3 { set; get; }
        public double DoubleVal { set; get; }

        // 定时器
        public string Address4 { set; get; }
        public string Name4 { set; get; }
        public int TimerVal { set; get; }

        /// <summary>
        /// Set by the waiter in Start and cleared by Start and Reset; not saved, so it is false
        /// after every load.
        /// </summary>
        [XmlIgnore]
        [BrowsableAttribute(false)]
        public bool Status { get; set; } = false;

        /// <summary>
        /// Type1 to Type4 are the labels the four-argument constructor compares against; they are
        /// instance properties, so during construction they still hold these defaults.
        /// </summary>
        [BrowsableAttribute(false)]
        public string Type1 { set; get; } = "布尔型";

        [BrowsableAttribute(false)]
        public string Type2 { set; get; } = "整型";

        [BrowsableAttribute(false)]
        public string Type3 { set; get; } = "浮点数";

        [BrowsableAttribute(false)]
        public string Type4 { set; get; } = "定时器";

        /// <summary>
        /// Used by XmlSerializer and for building a register by hand; no slot is filled.
        /// </summary>
        public MCStorageData()
        {

        }

        public MCStorageData(string addr, string name, string type, string value)
        {
            if (type == Type1)
            {
                Address1 = addr;
                Name1 = name;
                BoolVal = System.Convert.ToBoolean(value);
            }
            else if (type == Type2)
            {
                Address2 = addr;
                Name2 = name;
                IntVal = System.Convert.ToInt32(value);
            }
            else if (type == Type3)
            {
                Address3 = addr;
                Name3 = name;
                DoubleVal = System.Convert.ToDouble(value);
            }
            else if (type == Type4)
            {
                Address4 = addr;
                Name4 = name;
                TimerVal = System.Convert.ToInt32(value);
            }
        }
    }

    // 输入信号
    public class MCInputSignals
    {
        /// <summary>
        /// Reads the backing field as it stands, so the list must already exist through ListInput
        /// or Count; an index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public MCInput this[int index]
        {
            get
            {
                return this.listInput[index];
            }
        }

        public MCInput this[string name]
        {
            get
            {
                // ToList copies the list so List.Find can be used, and the first input whose Name
                // equals the key wins. On a miss the message with the name goes to Util.Notify
                // with true and null is returned, so callers must test for null before reading
                // Status.
                MCInput input = this.listInput.ToList().Find(x => x.Name == name);
                if (input == null)
                {
                    string Message = string.Format("不存在[输入IO]{0},请重新配置", name);
                    Util.Notify(Message, true);
                    return null;
                }
                else
                    return input;
            }
        }

        public int Count
        {
            get
            {
                // Creates an empty list on first use, so a fresh object reports 0 instead of
                // failing.
                if(listInput==null)
                    listInput = new BindingList<MCInput>();
                return listInput.Count;
            }
        }

        /// <summary>
        /// Returns the position of the first input with that name, or -1 without any notification,
        /// unlike the name indexer.
        /// </summary>
        public int GetIndex(string name)
        {
            int index = this.listInput.ToList().FindIndex(x => x.Name == name);

            return index;
        }

        /// <summary>
        /// Never returns null: if the field is null, even after null was assigned through the
        /// setter, the next read replaces it with an empty BindingList. The setter stores the given
        /// list itself, so later edits to that list show up here.
        /// </summary>
        public BindingList<MCInput> ListInput
        {
            get { if (this.listInput == null) { this.listInput = new BindingList<MCInput>(); } return listInput; }
            set { listInput = value; }
        }

        private BindingList<MCInput> listInput;
    }

    // 输出信号
    public class MCOutputSignals
    {
        /// <summary>
        /// Same rules as the input indexer: the field must already exist, and an out-of-range index
        /// throws.
        /// </summary>
        public MCOutput this[int index]
        {
            get
            {
                return this.listOutput[index];
            }
        }

        public MCOutput this[string name]
        {
            get
            {
                // First output with an equal Name wins; a miss is sent to Util.Notify and returns
                // null.
                MCOutput output = this.listOutput.ToList().Find(x => x.Name == name);
                if (output == null)
                {
                    string Message = string.Format("不存在[输出IO]{0},请重新配置", name);
                    Util.Notify(Message, true);
                    return null;
                }
                else
                    return output;
            }
        }

        /// <summary>
        /// Returns -1 on a miss with no notification, and the first match when names repeat.
        /// </summary>
        public int GetIndex(string name)
        {
            int index = this.listOutput.ToList().FindIndex(x => x.Name == name);
            return index;
        }

        public int Count
        {
            get
            {
                if (listOutput == null)
                    listOutput = new BindingList<MCOutput>();
                return listOutput.Count;
            }
        }

        public BindingList<MCOutput> ListOutput
        {
            // Created lazily like ListInput, so it never returns null.
            get { if (this.listOutput == null) { this.listOutput = new BindingList<MCOutput>(); } return listOutput; }
            set { listOutput = value; }
        }

        private BindingList<MCOutput> listOutput;
    }

    // 点位信号
    public class MCPoints
    {
        public MCPoint this[int index]
        {
            get
            {
               // Indexes straight into the backing list, which ListPosition or Count must have
               // created.
               return this.listPosition[index];
            }
        }

        public MCPoint this[string name]
        {
            get
            {
               // Matches 名称, not the 点位 label, so when two points share a 名称 the second cannot be
               // reached by name.
               MCPoint point = this.listPosition.ToList().Find(x => x.名称 == name);
               if (point == null)
               {
                        string Message = string.Format("不存在[点位]{0},请重新配置", name);                       
                        Util.Notify(Message, true);
                    return null;
               }
               else
                   return point;
            }
        }

        public int Count
        {
            get
            {
                if (listPosition == null)
                    listPosition = new BindingList<MCPoint>();
                return listPosition.Count;
            }
        }

        public BindingList<MCPoint> ListPosition
        {
            // Returns an empty list rather than null when nothing was assigned.
            get { if (this.listPosition == null) { this.listPosition = new BindingList<MCPoint>(); } return listPosition; }
            set { listPosition = value; }
        }


        private BindingList<MCPoint> listPosition;
    }

    // 报警信号
    public class MCAlarms
    {
        public AlarmData this[int index]
        {
            get
            {
                return this.listAlarm[index];
            }
        }

        public AlarmData this[string alarmmsg]
        {
            get
            {
                // Alarms are found by their message text, not their Code; a miss is reported and
                // gives null.
                AlarmData alarm = this.listAlarm.ToList().Find(x => x.AlarmMsg == alarmmsg);
                if (alarm == null)
                {
                    string Message = string.Format("不存在[报警信息]{0},请重新配置", alarmmsg);
                    Util.Notify(Message, true);
                    return null;
                }
                else
                    return alarm;
            }
        }

        public int Count
        {
            get
            {
                if (listAlarm == null)
                    listAlarm = new BindingList<AlarmData>();
                return listAlarm.Count;
            }
        }

        public BindingList<AlarmData> ListAlarm
        {
            get { if (this.listAlarm == null) { this.listAlarm = new BindingList<AlarmData>(); } return listAlarm; }
            set { listAlarm = value; }
        }

        private BindingList<AlarmData> listAlarm;
    }

    // 历史报警信号
    public class MCHistoryAlarms
    {
        public AlarmHistory this[int index]
        {
            get
            {
                // Like the other collections, reads the field without creating it first.
                return this.listHistoryAlarm[index];
            }
        }

        public AlarmHistory this[string alarmCode]
        {
            get
            {
                // 根据报警代表查找历史报警信息
                AlarmHistory alarm = this.listHistoryAlarm.ToList().Find(x => x.Code == alarmCode);
                // Unlike the other name indexers, a missing code returns null silently, with no
                // Util.Notify message.
                return alarm;
            }
        }

        public int Count
        {
            get
            {
                if (listHistoryAlarm == null)
                    listHistoryAlarm = new BindingList<AlarmHistory>();
                return listHistoryAlarm.Count;
            }
        }

        public BindingList<AlarmHistory> ListHistoryAlarm
        {
            get { if (this.listHistoryAlarm == null) { this.listHistoryAlarm = new BindingList<AlarmHistory>(); } return listHistoryAlarm; }
            set { listHistoryAlarm = value; }
        }

        private BindingList<AlarmHistory> listHistoryAlarm;
    }

    // 寄存器信号
    public class MCStorageS
    {
        public MCStorageData this[int index]
        {
            get
            {
                // Goes through ListStorage, so unlike the input indexer it creates the list before
                // indexing; an empty list still throws for any index.
                return this.ListStorage[index];
            }
        }

        public MCStorageData this[string name]
        {
            get
            {
                // A register matches if any of its four slot names equals the key, so a bool entry
                // and a timer entry with the same name collide and the first one in the list wins.
                MCStorageData storage = this.ListStorage.ToList().Find(x => x.Name1 == name || x.Name2 == name || x.Name3 == name || x.Name4 == name);
                if (storage == null)
                {
                    string Message = string.Format("不存在[寄存器]{0},请重新配置", name);
                    Util.Notify(Message, true);
                    return null;
                }
                else
                    return storage;
            }
        }

        public int Count
        {
            get
            {
                if (listStorage == null)
                    listStorage = new BindingList<MCStorageData>();
                return listStorage.Count;
            }
        }

        public BindingList<MCStorageData> ListStorage
        {
            get { if (this.listStorage == null) { this.listStorage = new BindingList<MCStorageData>(); } return listStorage; }
            set { listStorage = value; }
        }

        private BindingList<MCStorageData> listStorage;
    }

    // 定时器
    public class MCTimer
    {
        public MCTimer()
        {

        }
        public MCTimer(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Works like MCStorageData.Start but waits on time: Status is cleared here and again on
        /// the pool thread, then set true once time milliseconds have passed since the waiter
        /// started. It returns at once, so callers poll Status.
        /// </summary>
        public void Start()
        {
            Status = false;
            Task.Run(()=>
            {
                Status = false;

                int iTickStart = System.Environment.TickCount;
                // The elapsed value is an int subtraction, which stays right across a TickCount
                // wrap. With time 200 the loop sleeps in 1 ms steps until at least 200 ms have
                // gone, and a time of 0 or less sets Status true straight away.
                while ((System.Environment.TickCount - iTickStart) < this.time)
                {
					System.Threading.Thread.Sleep(1);
                }
                this.Status = true;
            });
        }

        /// <summary>
        /// Does not cancel a waiter that is still running; that waiter sets Status true later.
        /// </summary>
        public void Reset()
        {
            Status = false;
        }

        public string Name { get; set; }
        /// <summary>
        /// Milliseconds, compared with the TickCount difference in Start; it is saved, while Status
        /// is not.
        /// </summary>
        public int time { get; set; }

        [XmlIgnore]
        public bool Status { get; set; } = false;        
    }

    public class MCTimers
    {
        public MCTimer this[int index]
        {
            get
            {
                return this.listTimers[index];
            }
        }

        public MCTimer this[string name]
        {
            get
            {
                // First timer with an equal Name wins; on a miss the name goes to Util.Notify and
                // null is returned.
                MCTimer timer = this.listTimers.ToList().Find(x => x.Name == name);
                if (timer == null)
                {
                    string Message = string.Format("不存在定时器]{0},请重新配置", name);
                    Util.Notify(Message, true);
                    return null;
                }
                else
                    return timer;
            }
        }

        public int Count
        {
            get
            {
                if (listTimers == null)
                    listTimers = new BindingList<MCTimer>();
                return listTimers.Count;
            }
        }

        public BindingList<MCTimer> ListTimers
        {
            get { if (this.listTimers == null) { this.listTimers = new BindingList<MCTimer>(); } return listTimers; }
            set { listTimers = value; }
        }

        private BindingList<MCTimer> listTimers;
    }

    //放盘参数定义
    public class tagTrayUnit
    {
        public tagTrayUnit()
        {

        }
        /// <summary>
        /// Sets only the tray count; spacings start at 0, and rows and columns at 1.
        /// </summary>
        public tagTrayUnit(int num)
        {
            this.I_盘个数 = num;
        }

        public int I_盘个数 { get; set; } = 1;    //表示托盘个数，只有镜头盘用到，镜片盘个数在代码中默认为2
        public double I_行间距 { get; set; }    //表示在每片盘内，不同视野图像之间的相对位置关系(使用匹配，精确测量偏移量没有定义)，无法计算取料的位置
        public double I_列间距 { get; set; }

        public double I_盘行间距 { get; set; }     //单盘上的一个视野ROI在其他托盘上的图像坐标变化(给软件提高匹配效率)
        public double I_盘列间距 { get; set; }
               
        

        public int I_行数 { get; set; } = 1;  //单片盘的视野数(一个镜头盘的镜头数量，把镜片盘看成只有一行，默认镜头盘一行，三列)
        public int I_列数 { get; set; } = 1;
    }

    //Z轴参数
    public class tagAxisZParam
    {
        public int 压力模式 { get; set; } = 0;  //0——轴控上不带压力传感器；1——带压力传感器，通过PR，2——通过模拟输出
       

        public double 待机位 { get; set; }
        public double 取料位1 { get; set; }   //取镜头需要两个取料点，在这里取料位1为取料的初始位，无需取
        public double 取料位2 { get; set; }   //取料位2为最终取料的位置
        public double 组装高度 { get; set; }
        public double 组装慢速长度 { get; set; }  //实际的慢速

        //标定修正后的坐标数据
        public double 标定位1 { get; set; }
        public double 标定位2 { get; set; }

        //速度曲线参数
        public double 取料上升速度 { get; set; }
        public double 取料下降速度 { get; set; }
        public double 组装快速 { get; set; }
        public double 组装下降慢速 { get; set; }

        //压力位与驱动速度
        public double 组装压力 { get; set; }
        public double 保压时间 { get; set; }
        public double JOG速度 { get; set; }
        public double 组装上升慢速 { get; set; }
        public double 抛料高度 { get; set; }


        //通过PR下载压力组装压力的加速过程时间段
        public double 压力递增时间 { get; set; }

        //精度组装
        public double 精度组装压力 { get; set; }
        public double 精度组装高度 { get; set; }
        public double 精度取回压力 { get; set; }
        public double 精度取回高度 { get; set; }

        public double 输入压力 { get; set; }
    }

    //工位参数(主要面向镜片模式)
    public class tagStationParams
    {       
        public tagStationParams()
        {

        }
        /// <summary>
        /// Overwrites the LensOptic tray count (default 3) and its rows and columns; LensClone
        /// keeps its count of 2 and its 1x1 layout.
        /// </summary>
        public tagStationParams(int 料盘个数, int 镜片行, int 镜片列)
        {      
            LensOptic.I_盘个数 = 料盘个数;
            LensOptic.I_行数 = 镜片行;
            LensOptic.I_列数 = 镜片列;
        }

        /// <summary>
        /// Public fields, so XmlSerializer saves them like properties; each station gets its own
        /// tray objects.
        /// </summary>
        public tagTrayUnit LensClone = new tagTrayUnit(2); //镜头盘使用和镜片计算保持一致，镜片模式默认2盘
        public tagTrayUnit LensOptic = new tagTrayUnit(3); //镜片盘使用和镜片计算保持一致，默认3盘

        //--------------------------------

        //只是为了一体机使用旋壁机取镜头

        //设定镜片的偏移角度，最简单的使用方式就是顺时针90度
        public double AssmblyAngle { set; get; } = 0.0;

        //针对镜片综合项的
        public double RotateSpeed { set; get; } = 100.00f;

        public double XibiRotateCenterRow { set; get; } = 0.00;
        public double XibiRotateCenterCol { set; get; } = 0.00;

        //----------针对镜片模式
        //是否使用二次夹爪功能，取镜头之后切换成二次镜头夹取
        public bool IsSecondDaya { set; get; } = false;         //是否使用二次取料夹爪
        public double SecondDayaAngle { set; get; } = 0.00;       //二次取料夹爪的角度

        /// <summary>
        /// Each station owns its own Z parameters and its own timer set, and that timer set starts
        /// with an empty list.
        /// </summary>
        public tagAxisZParam ZParams = new tagAxisZParam();     //注射组立时使用

        //保持配方中拡展的32组定时器
        public MCTimers Times = new MCTimers();
    }

    public class tagSysPressure
    {
        public tagSysPressure()
        {

        }
        /// <summary>
        /// Sets the index and the input pressure; 实际压力 starts at 0.
        /// </summary>
        public tagSysPressure(int num, double inputPressure)
        {
            this.序号 = num;
            this.输入压力 = inputPressure;
        }

        public int 序号 { get; set; }
        [CategoryAttribute("压力"), DescriptionAttribute("输入压力"), DisplayNameAttribute("输入压力")]
        public double 输入压力 { get; set; } 
        public double 实际压力 { get; set; }
    }

    //压力类
    public class MCPressures
    {
        /// <summary>
        /// A plain List, unlike the BindingList collections, so a bound control gets no change
        /// notice when pressures are added or removed; the getter never returns null.
        /// </summary>
        public List<tagSysPressure> ListMcPressures
        {
            get { if (this.listMcPressures == null) { this.listMcPressures = new List<tagSysPressure>(); } return listMcPressures; }
            set { listMcPressures = value; }
        }

        private List<tagSysPressure> listMcPressures;
    }

    
    //全局参数
    public class tagSysParams
    {        
        //ture——单工位；false——多工位
        public int StationMode { get; set; } = 0;                    

        //true——物料模式作业；false——预作业
        public bool IsAirRun { get; set; }

        //分光使用
        public bool IsUseGuangshan { get; set; } = false;
        public bool IsDnCamDoOnce { get; set; } = false;

        //让镜筒的补偿角度为对称角的差值
        public bool IsUseXibiTakeCones { get; set; } = false;

        //不良品直接替换
        public bool IsUseNGBactoReplace { get; set; } = false;

        //使用整套镜片为物料组装，只适用于单工位
        public double AssmblyAngle { get; set; }

        //组装顺序
        public int AssmeblyOrder { get; set; } = 0;                   //0 - 物料优先；1 - 点位优先

        //多工位视同镜片一样，单工位可使用整套镜片配置
        public bool IsAssembSameLens { get; set; } = true;            //单工位可使用同一份镜片匹配后的角度

        //最大拍照次数
        public int 镜片拍照最大次数 { get; set; } = 5;
        public int 镜片检查拍照最大次数 { get; set; } = 5;
        public int 镜筒拍照最大次数 { get; set; } = 5;
        public double 镜片最大纠偏 { get; set; } = 3.00;       //角度表示
        public double 镜筒最大纠偏 { get; set; } = 3.00;

        public bool IsLensContinuousShot { get; set; } = false;
    }



    //系统句柄
    public class MCFactory
    {
        /// <summary>
        /// Backing field of the shared instance; it stays null until Instance is first read or set.
        /// </summary>
        private static MCFactory _instance = null;

        /// <summary>
        /// Creates the instance on first read. The setter replaces the shared object for every
        /// later reader, and setting null makes the next read build a new, empty one.
        /// </summary>
        public static MCFactory Instance
        {
            get
            { 
                if (_instance == null)
                {
                    _instance = new MCFactory();
                }
                return _instance;
            }
            set { _instance = value; }
        }
        
        //拼装设备坐标
        public List<MCPoints> ListPoints = new List<MCPoints>();

        //拼装设备工位参数
        public List<tagStationParams> ListStaParams = new List<tagStationParams>();

        //系统参数
        public tagSysParams SysParams = new tagSysParams();
    }

    //系统句柄
    public class MCSysParams
    {
        /// <summary>
        /// Same lazy pattern as MCFactory, with its own pressure and point lists, which start
        /// empty.
        /// </summary>
        private static MCSysParams _instance = null;

        public static MCSysParams Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MCSysParams();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        // 压力
        public List<MCPressures> ListPressures = new List<MCPressures>();

        // 点位
        public List<MCPoints> ListPoints = new List<MCPoints>();

        // 坐标轴到达限位距离
        public double[] PositiveMaxDist = new double[10];
        /// <summary>
        /// Ten slots per direction here, independent of the twenty-slot arrays in MCSysParam; both
        /// start at 0.0.
        /// </summary>
        public double[] NegativeMaxDist = new double[10];
    }

    // 报警数据
    public class AlarmData
    {
        /// <summary>
        /// Needed by XmlSerializer to rebuild the alarm table.
        /// </summary>
        public AlarmData()
        {
        }

        public AlarmData(string code, string level, string msg, string help)
        {
            Code = code;
            Level = level;
            AlarmMsg = msg;
            AlarmHelp = help;
        }

        public string Code { get; set; }
        public string Level { get; set; }
        public string AlarmMsg { get; set; }
        public string AlarmHelp { get; set; }

        /// <summary>
        /// Runtime-only result text, not saved and hidden from the grid.
        /// </summary>
        [XmlIgnore]
        [BrowsableAttribute(false)]
        public string AlarmResult { get; set; }

        /// <summary>
        /// Returns AlarmMsg as stored, which may be null.
        /// </summary>
        public string GetAlarmMessage()
        {
            return AlarmMsg;
        }
    }

    // 历史报警记录
    public class AlarmHistory
    {
        public AlarmHistory()
        {
        }
        
        public AlarmHistory(string code, string level, string msg, string help)
        {
            Code = code;
            Level = level;
            AlarmMsg = msg;
            AlarmHelp = help;
        }

        /// <summary>
        /// Copies an active alarm into a history entry and stamps Time with
        /// DateTime.Now.ToString(), whose format follows the current culture; the four-string
        /// constructor leaves Time null, and AlarmResult is not copied.
        /// </summary>
        public AlarmHistory(AlarmData data)
        {
            this.Time = System.DateTime.Now.ToString();
            this.Code = data.Code;
            this.Level = data.Level;
            this.AlarmMsg = data.AlarmMsg;
            this.AlarmHelp = data.AlarmHelp;
        }

        public string Time { get; set; }
        public string Code { get; set; }
        public string Level { get; set; }
        public string AlarmMsg { get; set; }
        public string AlarmHelp { get; set; }

        [XmlIgnore]
        [BrowsableAttribute(false)]
        public string AlarmResult { get; set; }

        public string GetAlarmMessage()
        {
            return AlarmMsg;
        }
    }
}
