/*
 * Implements the CtrlCardBase card layer on the LTDMC functions, as one instance kept in the
 * shared CtrlCardItem slot. InitCard must run first: it opens the board and loads each axis's
 * pulse equivalent from MotionControl.Instance.MM2Pluse. After that, the *_unit calls take user
 * units, while position and encoder reads return raw pulses. Single-axis moves, jogs and homing go
 * through per-axis profiles. Line interpolation uses coordinate system 0 over any two or three
 * axes, while arcs, continuous lists and the camera and calibration hooks drive the 镜筒X/镜筒Y pair
 * on card 0. Outputs, servo pins and the status snapshot treat level 0 as on, while ReadInput
 * leaves the level to compare against to its caller.
 */
using System.Linq;
using System.Threading;
using Emotion;
using Yoga.Common;

namespace Yoga.LT.DASM
{
    /// <summary>
    /// 雷赛DMC运动控制卡，通过LTDMC操作0号卡的10个轴。
    /// Positions and speeds handed in are user units; what is read back stays in pulses.
    /// </summary>
    public class LTDAssmb : CtrlCardBase
    {
        /// <summary>
        /// Every per-axis loop here runs from 0 to AxisCount - 1 and casts the index to Axis, so
        /// the axes are taken to be numbered 0 to 9.
        /// </summary>
        const int AxisCount = 10;
        //插补坐标系
        const ushort Crd = 0;
        //镜筒XY平台，圆弧与连续插补使用
        static readonly ushort[] TableAxes = new ushort[] { (ushort)Axis.镜筒X, (ushort)Axis.镜筒Y };

        /// <summary>
        /// 单列使用，保存在CtrlCardItem
        /// </summary>
        public static LTDAssmb Instance
        {
            get
            {
                // The instance is created lazily on first use; if CtrlCardItem already holds
                // another CtrlCardBase subtype, the cast below throws instead.
                if (CtrlCardItem == null)
                {
                    CtrlCardItem = new LTDAssmb();
                }
                return (LTDAssmb)CtrlCardItem;
            }
        }

        public override CtrlCardBase GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Returns 0 on success and 1 when dmc_board_init reports no card (zero or a negative
        /// code); filename is not used. Equivalents are set on card 0 only, as pulses per user
        /// unit: with 1000, as the tests load for axis 0, a 12.5 target becomes 12500 pulses.
        /// </summary>
        public override int InitCard(string filename)
        {
            if (LTDMC.dmc_board_init() <= 0)
            {
                return 1;
            }
            //脉冲当量
            for (ushort i = 0; i < AxisCount; i++)
            {
                LTDMC.dmc_set_equiv(0, i, MotionControl.Instance.MM2Pluse[i]);
            }
            return 0;
        }

        public override bool UnInitCard()
        {
            // Success is the driver's return code 0.
            return LTDMC.dmc_board_close() == 0;
        }

        public override void CloseCard()
        {
            // Stops every axis with stop mode 1 (OnStop defaults to 0) before closing; the result
            // of UnInitCard is dropped, so a failed close is not reported.
            for (int i = 0; i < AxisCount; i++)
            {
                OnStop(0, (Axis)i, 1);
            }
            UnInitCard();
        }

        /// <summary>
        /// The Input and Input2 overloads pass the enum value straight through as the bit number;
        /// the caller chooses the card, and the tests read Input on card 0 and Input2 on card 1.
        /// </summary>
        public override bool ReadInput(int cardNo, Input num, int mode)
        {
            return ReadInput(cardNo, (int)num, mode);
        }

        public override bool ReadInput(int cardNo, Input2 num, int mode)
        {
            return ReadInput(cardNo, (int)num, mode);
        }

        public override bool ReadInput(int cardNo, int num, int mode)
        {
            // True when the raw level equals mode, so on active-low inputs mode 0 asks whether the
            // signal is present: an untouched input reads 1, giving false for mode 0 and true for
            // mode 1.
            return LTDMC.dmc_read_inbit((ushort)cardNo, (ushort)num) == mode;
        }

        /// <summary>
        /// Writes the raw level without inverting it, so 0 switches an active-low output on.
        /// </summary>
        public override bool WriteOutput(int cardNo, int num, int val)
        {
            return LTDMC.dmc_write_outbit((ushort)cardNo, (ushort)num, (ushort)val) == 0;
        }

        //低电平有效
        public override bool OperateOutput(int Adress, bool b_On)
        {
            // Card 0 only; Adress counts across both ports, e.g. 33 is bit 1 of port 1.
            return WriteOutput(0, Adress, b_On ? 0 : 1);
        }

        public override bool GetOutput(int cardNo, int num)
        {
            // An output counts as on at level 0, so WriteOutput(card, n, 0) followed by
            // GetOutput(card, n) gives true.
            return LTDMC.dmc_read_outbit((ushort)cardNo, (ushort)num) == 0;
        }

        /// <summary>
        /// Both positions are pulse counts, not units: LogPos is the commanded count and ActPos the
        /// encoder count. The speed is truncated to int, and the return value is always 0.
        /// </summary>
        public override int GetCurrentInf(int cardNo, Axis axis, out int LogPos, out int ActPos, out int Speed)
        {
            LogPos = LTDMC.dmc_get_position((ushort)cardNo, (ushort)axis);
            ActPos = LTDMC.dmc_get_encoder((ushort)cardNo, (ushort)axis);
            Speed = (int)LTDMC.dmc_read_current_speed((ushort)cardNo, (ushort)axis);
            return 0;
        }

        public override int GetSingAxisCurrentInf(int cardNo, Axis axis)
        {
            return LTDMC.dmc_get_position((ushort)cardNo, (ushort)axis);
        }

        public override int GetStatus(int cardNo, Axis axis, int mode)
        {
            // Mode 0 gives dmc_check_done's result (1 when stopped, 0 while moving, as
            // SingleAxisArrive reads it); any other mode gives the axis IO bit mask that
            // checkStatus decodes.
            if (mode == 0)
            {
                return LTDMC.dmc_check_done((ushort)cardNo, (ushort)axis);
            }
            return (int)LTDMC.dmc_axis_io_status((ushort)cardNo, (ushort)axis);
        }

        public override void OnChangeSpeed(int cardNo, Axis axis, double startV, double speed, double taccdec = 0.2)
        {
            // startV is not used; speed is in units.
            LTDMC.dmc_change_speed_unit((ushort)cardNo, (ushort)axis, speed, taccdec);
        }

        public override int GetCurrentActPos(ushort cardNo, ushort axis)
        {
            return LTDMC.dmc_get_encoder(cardNo, axis);
        }

        /// <summary>
        /// Loads the profile in units, with startV also as the stop speed, then starts the move.
        /// add and vacc are not used; pulse is a distance or target in user units, converted by the
        /// axis equivalent, and dir matters only for LinkAge.
        /// </summary>
        public override void OnMove(int cardNo, Axis axis, double startV, double speed, int add, double pulse,
                         RUNMODE runmode, double tacc = 0.1, double decc = 0.1,
                           double vacc = 0.1, int dir = 1)
        {
            ushort card = (ushort)cardNo;
            ushort ax = (ushort)axis;
            LTDMC.dmc_set_profile_unit(card, ax, startV, speed, tacc, decc, startV);
            // LinkAge jogs (direction 1 for dir > 0, else 0) until stopped. Sym_Relative moves by
            // pulse (posi_mode 0). Every other mode, Sym_Absolute included, moves to pulse as an
            // absolute target. E.g. at 12500 pulses, a relative -2.25 at equivalent 1000 ends at
            // 10250.
            switch (runmode)
            {
                case RUNMODE.LinkAge:
                    LTDMC.dmc_vmove(card, ax, (ushort)(dir > 0 ? 1 : 0));
                    break;
                case RUNMODE.Sym_Relative:
                    LTDMC.dmc_pmove_unit(card, ax, pulse, 0);
                    break;
                default:
                    LTDMC.dmc_pmove_unit(card, ax, pulse, 1);
                    break;
            }
        }

        public override void OnWaitAxisStoping(int cardNo,
                                       Axis axis1, Axis axis2 = Axis.IDLE,
                                     Axis axis3 = Axis.IDLE, Axis axis4 = Axis.IDLE, Axis axis5 = Axis.IDLE, Axis axis6 = Axis.IDLE)
        {
            // Waits for each named axis in turn and skips IDLE entries, so it returns only once
            // all of them report done.
            foreach (var axis in new[] { axis1, axis2, axis3, axis4, axis5, axis6 })
            {
                if (axis != Axis.IDLE)
                {
                    OnWaitOneAxisStoping(cardNo, axis);
                }
            }
        }

        public override void OnWaitOneAxisStoping(int cardNo, Axis axis)
        {
            // Polls every millisecond with no timeout, so a jogging axis must be stopped elsewhere
            // before this returns.
            while (!SingleAxisArrive((ushort)cardNo, (ushort)axis))
            {
                Thread.Sleep(1);
            }
        }

        public override void OnInpMove2(int cardNo, Axis axis1, Axis axis2,
            double pluse1, double pluse2, double lspd, double hspd,
            RUNMODE runmode = RUNMODE.Sym_Absolute, double tacc = 0.1)
        {
            InpLine((ushort)cardNo, new[] { (ushort)axis1, (ushort)axis2 }, new[] { pluse1, pluse2 }, lspd, hspd, runmode, tacc);
        }

        public override void OnInpMove3(int cardNo, Axis axis1, Axis axis2, Axis axis3, double pluse1, double pluse2,
         double pluse3, double lspd, double hspd, RUNMODE runmode = RUNMODE.Sym_Absolute, double tacc = 0.1)
        {
            InpLine((ushort)cardNo, new[] { (ushort)axis1, (ushort)axis2, (ushort)axis3 }, new[] { pluse1, pluse2, pluse3 }, lspd, hspd, runmode, tacc);
        }

        //直线插补，相对或绝对
        void InpLine(ushort cardNo, ushort[] axes, double[] pos, double lspd, double hspd, RUNMODE runmode, double tacc)
        {
            // Every line move shares coordinate system 0, so each call reloads its vector profile.
            // lspd is both the start and stop speed, and tacc both the acceleration and
            // deceleration.
            LTDMC.dmc_set_vector_profile_unit(cardNo, Crd, lspd, hspd, tacc, tacc, lspd);
            // Sym_Relative maps to posi_mode 0 and every other mode to absolute 1: a relative (1,
            // -1) from (3, 4) units ends at (4000, 3000) pulses.
            LTDMC.dmc_line_unit(cardNo, Crd, (ushort)axes.Length, axes, pos, (ushort)(runmode == RUNMODE.Sym_Relative ? 0 : 1));
        }

        public override void OnInpCenterUnitMove(double cen1, double cen2,
        double pos1, double pos2, double lspd,
        double hspd, ushort arc_dir = 1, int circle = 0, ushort posi_mode = 1)
        {
            // Arc on card 0's table pair: pos is the end point and cen the centre, in units.
            // Acceleration times are fixed at 0.1; arc_dir, circle and posi_mode pass straight to
            // the driver.
            LTDMC.dmc_set_vector_profile_unit(0, Crd, lspd, hspd, 0.1, 0.1, lspd);
            LTDMC.dmc_arc_move_center_unit(0, Crd, 2, TableAxes, new[] { pos1, pos2 }, new[] { cen1, cen2 }, arc_dir, circle, posi_mode);
        }

        public override void OnInpRadiusUnitMove(double radius, double pos1,
               double pos2, double lspd,
         double hspd, ushort arc_dir = 1, int circle = 0, ushort posi_mode = 1)
        {
            // Like the centre form, but the arc is given by its radius and end point.
            LTDMC.dmc_set_vector_profile_unit(0, Crd, lspd, hspd, 0.1, 0.1, lspd);
            LTDMC.dmc_arc_move_radius_unit(0, Crd, 2, TableAxes, new[] { pos1, pos2 }, radius, arc_dir, circle, posi_mode);
        }

        public override bool SetPos(ushort Cardno, int Axis, double SetLogicPulsePos, double SetActualPulsePos)
        {
            // Takes raw pulses, truncated toward zero by the int casts (1234.9 becomes 1234). The
            // non-short-circuit & writes the encoder even when setting the commanded count fails,
            // and the result is true only if both succeed.
            return LTDMC.dmc_set_position(Cardno, (ushort)Axis, (int)SetLogicPulsePos) == 0
                & LTDMC.dmc_set_encoder(Cardno, (ushort)Axis, (int)SetActualPulsePos) == 0;
        }

        public override bool checkStatus(out bool[] sigX, out bool[] sigY, out bool[] axesIsMoving,
        out double[] axesLogicPos, out double[] axesActualPos,
         out double[] axesLogicSpeed, out double[] axesActualSpeed,
        out bool[] PositiveHardLimit, out bool[] NegativeHardLimit, out bool[] OGR, out bool[] PositiveSoftLimit, out bool[] NegativeSoftLimit, out bool[] Alarm, out bool[] EMG, out bool[] ServoOn, out bool[] EZ)
        {
            //输入输出口0-1，低电平有效
            for (ushort port = 0; port < 2; port++)
            {
                // Bit n of port p becomes entry p * 32 + n, true when its level is 0; e.g. input
                // 40 is bit 8 of port 1.
                uint inport = LTDMC.dmc_read_inport(0, port);
                uint outport = LTDMC.dmc_read_outport(0, port);
                for (int bit = 0; bit < 32; bit++)
                {
                    InputArr[port * 32 + bit] = ((inport >> bit) & 1) == 0;
                    OutputArr[port * 32 + bit] = ((outport >> bit) & 1) == 0;
                }
            }
            sigX = InputArr;
            sigY = OutputArr;

            // Every per-axis array is allocated afresh on each call and has AxisCount entries, all
            // read from card 0.
            axesIsMoving = new bool[AxisCount];
            axesLogicPos = new double[AxisCount];
            axesActualPos = new double[AxisCount];
            axesLogicSpeed = new double[AxisCount];
            axesActualSpeed = new double[AxisCount];
            PositiveHardLimit = new bool[AxisCount];
            NegativeHardLimit = new bool[AxisCount];
            OGR = new bool[AxisCount];
            PositiveSoftLimit = new bool[AxisCount];
            NegativeSoftLimit = new bool[AxisCount];
            Alarm = new bool[AxisCount];
            EMG = new bool[AxisCount];
            ServoOn = new bool[AxisCount];
            EZ = new bool[AxisCount];
            for (ushort i = 0; i < AxisCount; i++)
            {
                // Moving is the inverse of check done; positions stay in pulses, and the actual
                // speed simply repeats the commanded one.
                axesIsMoving[i] = LTDMC.dmc_check_done(0, i) == 0;
                axesLogicPos[i] = LTDMC.dmc_get_position(0, i);
                axesActualPos[i] = LTDMC.dmc_get_encoder(0, i);
                axesLogicSpeed[i] = LTDMC.dmc_read_current_speed(0, i);
                axesActualSpeed[i] = axesLogicSpeed[i];

                // The IO mask bits read are: 0 alarm, 1 and 2 positive and negative hard limit, 3
                // emergency stop, 4 origin, 6 and 7 soft limits, and 9 EZ; bits 5 and 8 are not
                // read. Servo on means the pin sits at level 0, as SevOn writes it.
                uint io = LTDMC.dmc_axis_io_status(0, i);
                Alarm[i] = (io & (1 << 0)) != 0;
                PositiveHardLimit[i] = (io & (1 << 1)) != 0;
                NegativeHardLimit[i] = (io & (1 << 2)) != 0;
                EMG[i] = (io & (1 << 3)) != 0;
                OGR[i] = (io & (1 << 4)) != 0;
                PositiveSoftLimit[i] = (io & (1 << 6)) != 0;
                NegativeSoftLimit[i] = (io & (1 << 7)) != 0;
                EZ[i] = (io & (1 << 9)) != 0;
                ServoOn[i] = LTDMC.dmc_read_sevon_pin(0, i) == 0;
            }
            // Returns true whatever the driver calls returned.
            return true;
        }

        public override bool home(int Axis, double HighSpeed, double LowSpeed, double vel, int HomeMode, int HomeDirectionPositive)
        {
            // Acceleration times are fixed at 0.1, vel is passed as the velocity mode and the EZ
            // count is 0. True only means homing started; completion must be checked afterwards,
            // as Go_Home does with OnWaitOneAxisStoping and GetSystemHomeStatus.
            LTDMC.dmc_set_home_profile_unit(0, (ushort)Axis, LowSpeed, HighSpeed, 0.1, 0.1);
            LTDMC.dmc_set_homemode(0, (ushort)Axis, (ushort)HomeDirectionPositive, vel, (ushort)HomeMode, 0);
            return LTDMC.dmc_home_move(0, (ushort)Axis) == 0;
        }

        public override bool GetSystemHomeStatus(int axis)
        {
            ushort state = 0;
            // The driver's return code is ignored; if the read fails, state stays 0 and the result
            // is false.
            LTDMC.dmc_get_home_result(0, (ushort)axis, ref state);
            return state == 1;
        }

        public override bool SingleAxisArrive(ushort cardNo, ushort axis)
        {
            return LTDMC.dmc_check_done(cardNo, axis) == 1;
        }

        public override bool InpMoveArrive(ushort cardNo, ushort crd)
        {
            // Same test for coordinate system crd; OnWaitInpStoping passes its axis argument here
            // as that number.
            return LTDMC.dmc_check_done_multicoor(cardNo, crd) == 1;
        }

        public override void MC_SetPosition(int Axis, double Pos)
        {
            // Sets both counters to one position given in units, unlike SetPos, which takes
            // pulses; in the tests 45 on axis 9 becomes 3200 pulses in each.
            LTDMC.dmc_set_position_unit(0, (ushort)Axis, Pos);
            LTDMC.dmc_set_encoder_unit(0, (ushort)Axis, Pos);
        }

        //锁存，返回锁存的编码器值，未锁存返回-1
        public override int PosiitionLatch(ushort Myaxis, double pos, ushort Myltc_logic = 0)
        {
            // The latch is armed and its flag cleared before the absolute move, and the flag is
            // read only after the axis stops. The result is therefore the encoder count captured
            // during this move, in pulses, e.g. 6100 for a move to 6.1 with the signal active.
            LTDMC.dmc_set_ltc_mode(0, Myaxis, Myltc_logic, 0, 0);
            LTDMC.dmc_reset_latch_flag(0, Myaxis);
            LTDMC.dmc_pmove_unit(0, Myaxis, pos, 1);
            OnWaitOneAxisStoping(0, (Axis)Myaxis);
            if (LTDMC.dmc_get_latch_flag(0, Myaxis) == 0)
            {
                return -1;
            }
            return LTDMC.dmc_get_latch_value(0, Myaxis);
        }

        public override void OnWaitInpStoping(int cardNo, int axis)
        {
            while (!InpMoveArrive((ushort)cardNo, (ushort)axis))
            {
                Thread.Sleep(1);
            }
        }

        public override void SevOn(int cardNo, int axis)
        {
            // Level 0 turns the servo on and 1 turns it off, matching how checkStatus reads the
            // pin.
            LTDMC.dmc_write_sevon_pin((ushort)cardNo, (ushort)axis, 0);
        }

        public override void SevOff(int cardNo, int axis)
        {
            LTDMC.dmc_write_sevon_pin((ushort)cardNo, (ushort)axis, 1);
        }

        public override void SevOnOff(int cardNo, int axis)
        {
            // Toggles the pin: level 0 becomes 1, and any other level becomes 0, turning the servo
            // on.
            var pin = LTDMC.dmc_read_sevon_pin((ushort)cardNo, (ushort)axis);
            LTDMC.dmc_write_sevon_pin((ushort)cardNo, (ushort)axis, (ushort)(pin == 0 ? 1 : 0));
        }

        public override void ERCOnoff(ushort axis, ushort sel)
        {
            // Card 0; sel is written unchanged.
            LTDMC.dmc_write_erc_pin(0, axis, sel);
        }

        public override void OnStop(int cardNo, Axis axis, int stopMode = 0)
        {
            LTDMC.dmc_stop((ushort)cardNo, (ushort)axis, (ushort)stopMode);
        }

        //所有轴回原点，负方向，回零模式1
        public override bool Go_Home()
        {
            // All ten axes start homing before any wait begins, so they home together rather than
            // one after another. The start results from home are not checked; success needs every
            // axis's home result to read 1.
            for (int i = 0; i < AxisCount; i++)
            {
                home(i, 20, 5, 0, 1, 0);
            }
            for (int i = 0; i < AxisCount; i++)
            {
                OnWaitOneAxisStoping(0, (Axis)i);
            }
            return Enumerable.Range(0, AxisCount).All(GetSystemHomeStatus);
        }

        public override void Run()
        {
            // Only clears the flag; no motion starts.
            StopRunFlag = false;
        }

        public override void StopRun()
        {
            // The flag is set before the axes are stopped, each with OnStop's default mode 0.
            StopRunFlag = true;
            for (int i = 0; i < AxisCount; i++)
            {
                OnStop(0, (Axis)i);
            }
        }

        //移动镜筒平台到0号相机最后记录的位置
        public override void RunCatchPartToCamPos(int lspd, int hspd)
        {
            // Only camera 0's record is used; with none, the operator gets an error and nothing
            // moves.
            if (!dicCcData.ContainsKey(0) || dicCcData[0].Count == 0)
            {
                Util.Notify("相机0没有记录位置", true);
                return;
            }
            // Absolute move to the last stored point's X and Y in units; the int speeds are
            // widened to double.
            MCPoint p = dicCcData[0].Last();
            OnInpMove2(0, Axis.镜筒X, Axis.镜筒Y, p.X, p.Y, lspd, hspd);
        }

        //标定时按行列间距移动镜筒平台
        public override void CalibEvent(object sender, CalibEventArgs e)
        {
            // Relative move of col * gapCol on 镜筒X and row * gapRow on 镜筒Y at fixed speeds 5 and
            // 50, so each event steps from wherever the table is; sender is not used. In the tests
            // the products 15 and 8 take the table from (1500, 2500) to (16500, 10500) pulses.
            OnInpMove2(0, Axis.镜筒X, Axis.镜筒Y, e.col * e.gapCol, e.row * e.gapRow, 5, 50, RUNMODE.Sym_Relative);
        }

        //关闭工位吸嘴真空
        public override bool OnDetachPartOnce(Station station)
        {
            // Writes level 1 on card 1, switching the active-low vacuum off; any station other
            // than 左工位 gets the right nozzle.
            var vacuum = station == Station.左工位 ? Output2.左吸嘴真空 : Output2.右吸嘴真空;
            return WriteOutput(1, (int)vacuum, 1);
        }

        //记录相机拍照时镜筒平台的位置
        public override void OnCCDFinish(int ccdIndex)
        {
            var mc = MotionControl.Instance;
            // Stores the table's current position under ccdIndex for RunCatchPartToCamPos to
            // replay; the tests read 1.5 back after a move to 1.5, so the values are in units.
            OnSetPos(ccdIndex, new MCPoint(mc.GetAxisActpos((int)Axis.镜筒X), mc.GetAxisActpos((int)Axis.镜筒Y), 0, 0));
        }

        public override void OnInpContinueUnitMoveSet(double lspd, double hspd)
        {
            // Opens coordinate system 0's continuous list on the table pair and sets its profile.
            // This must precede the segment calls, and OnInpContinueMoveStart must follow them.
            LTDMC.dmc_conti_open_list(0, Crd, 2, TableAxes);
            LTDMC.dmc_conti_set_profile_unit(0, Crd, lspd, hspd, 0.1, 0.1, lspd);
        }

        public override void OnInpContinueMoveLineUnit(double tartgetPos1, double tartgetPos2, ushort Myposi_mode = 1)
        {
            // Only queues the segment; posi_mode 1, the default, makes the target absolute.
            LTDMC.dmc_conti_line_unit(0, Crd, 2, TableAxes, new[] { tartgetPos1, tartgetPos2 }, Myposi_mode, 0);
        }

        public override void OnInpContinueMoveArcUnit(double cen1, double cen2,
                                            double tartgetPos1, double tartgetPos2, int circles, ushort arc_dir)
        {
            // Queues an arc segment with an absolute target (posi_mode 1) and mark 0.
            LTDMC.dmc_conti_arc_move_center_unit(0, Crd, 2, TableAxes, new[] { tartgetPos1, tartgetPos2 }, new[] { cen1, cen2 }, arc_dir, circles, 1, 0);
        }

        public override void OnInpContinueMoveStart()
        {
            // Starts the queued segments and then closes the list; in the tests the table ends at
            // the last segment's target.
            LTDMC.dmc_conti_start_list(0, Crd);
            LTDMC.dmc_conti_close_list(0, Crd);
        }
    }
}
