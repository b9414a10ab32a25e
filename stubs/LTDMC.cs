// Stand-in for the other half of LTDMC, Leadshine's wrapper of LTDMC.dll, the driver of a DMC
// motion card that isn't here: a simulated card in managed code, with only the dmc_* members that
// LTDAssmb calls, under the vendor's names and types. Ten axes; two cards of two 32-bit input
// and output ports, every level starting at 1 (off). A move ends at once at its target, a jog
// runs until stopped, homing sets both counts to 0.
using System;
using System.Collections.Generic;

namespace Emotion
{
    public partial class LTDMC
    {
        const int AxisCount = 10;

        /// <summary>
        /// Input levels [card, port], as the machine's sensors would set them; only a test or the
        /// example writes them. Bit n of port p is input p * 32 + n; level 0 is active.
        /// </summary>
        public static uint[,] InputPorts = new uint[,] { { 0xFFFFFFFF, 0xFFFFFFFF }, { 0xFFFFFFFF, 0xFFFFFFFF } };
        /// <summary>
        /// Each axis's latch signal level, set the same way; the latch takes it when it equals the
        /// armed logic.
        /// </summary>
        public static ushort[] LatchSignals = new ushort[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        static uint[,] outputPorts = new uint[,] { { 0xFFFFFFFF, 0xFFFFFFFF }, { 0xFFFFFFFF, 0xFFFFFFFF } };
        /// <summary>
        /// One set of axis counters serves every card number, since the axis functions here ignore
        /// CardNo; on a real DMC card, each card number addresses its own board's axes.
        /// </summary>
        static int[] position = new int[AxisCount];
        static int[] encoder = new int[AxisCount];
        static double[] equiv = new double[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        static double[] maxVel = new double[AxisCount];
        static bool[] jogging = new bool[AxisCount];
        static ushort[] sevon = new ushort[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        static ushort[] erc = new ushort[AxisCount];
        static ushort[] homeResult = new ushort[AxisCount];
        static int[] latchLogic = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        static ushort[] latchFlag = new ushort[AxisCount];
        static int[] latchValue = new int[AxisCount];
        static ushort[] crdAxes;
        static List<Tuple<double[], ushort>> contiSegments = new List<Tuple<double[], ushort>>();

        public static short dmc_board_init()
        {
            // Always reports two cards, the rows of InputPorts, with nothing attached; the real
            // call returns the number of cards it finds.
            return (short)InputPorts.GetLength(0);
        }

        public static short dmc_board_close()
        {
            return 0;
        }

        public static short dmc_set_equiv(ushort CardNo, ushort axis, double equiv)
        {
            LTDMC.equiv[axis] = equiv;
            return 0;
        }

        public static short dmc_read_inbit(ushort CardNo, ushort bitno)
        {
            return (short)((InputPorts[CardNo, bitno / 32] >> (bitno % 32)) & 1);
        }

        public static short dmc_read_outbit(ushort CardNo, ushort bitno)
        {
            return (short)((outputPorts[CardNo, bitno / 32] >> (bitno % 32)) & 1);
        }

        public static short dmc_write_outbit(ushort CardNo, ushort bitno, ushort on_off)
        {
            uint mask = 1u << (bitno % 32);
            if (on_off == 0)
                outputPorts[CardNo, bitno / 32] &= ~mask;
            else
                outputPorts[CardNo, bitno / 32] |= mask;
            return 0;
        }

        public static uint dmc_read_inport(ushort CardNo, ushort portno)
        {
            return InputPorts[CardNo, portno];
        }

        public static uint dmc_read_outport(ushort CardNo, ushort portno)
        {
            return outputPorts[CardNo, portno];
        }

        public static int dmc_get_position(ushort CardNo, ushort axis)
        {
            return position[axis];
        }

        public static int dmc_get_encoder(ushort CardNo, ushort axis)
        {
            // Returns exactly what moves wrote into the commanded count; a real encoder reads
            // motor feedback, which can differ.
            return encoder[axis];
        }

        public static short dmc_set_position(ushort CardNo, ushort axis, int current_position)
        {
            position[axis] = current_position;
            return 0;
        }

        public static short dmc_set_encoder(ushort CardNo, ushort axis, int encoder_value)
        {
            encoder[axis] = encoder_value;
            return 0;
        }

        public static short dmc_set_position_unit(ushort CardNo, ushort axis, double pos)
        {
            return dmc_set_position(CardNo, axis, ToPulse(axis, pos));
        }

        public static short dmc_set_encoder_unit(ushort CardNo, ushort axis, double pos)
        {
            return dmc_set_encoder(CardNo, axis, ToPulse(axis, pos));
        }

        public static double dmc_read_current_speed(ushort CardNo, ushort axis)
        {
            return jogging[axis] ? maxVel[axis] * equiv[axis] : 0;
        }

        public static short dmc_set_profile_unit(ushort CardNo, ushort axis, double Min_Vel, double Max_Vel, double Tacc, double Tdec, double Stop_Vel)
        {
            maxVel[axis] = Max_Vel;
            return 0;
        }

        public static short dmc_pmove_unit(ushort CardNo, ushort axis, double Dist, ushort posi_mode)
        {
            MoveTo(axis, Dist, posi_mode);
            return 0;
        }

        public static short dmc_vmove(ushort CardNo, ushort axis, ushort dir)
        {
            jogging[axis] = true;
            return 0;
        }

        public static short dmc_change_speed_unit(ushort CardNo, ushort axis, double New_Vel, double Taccdec)
        {
            maxVel[axis] = New_Vel;
            return 0;
        }

        public static short dmc_check_done(ushort CardNo, ushort axis)
        {
            return (short)(jogging[axis] ? 0 : 1);
        }

        public static short dmc_stop(ushort CardNo, ushort axis, ushort stop_mode)
        {
            jogging[axis] = false;
            return 0;
        }

        public static short dmc_write_sevon_pin(ushort CardNo, ushort axis, ushort on_off)
        {
            sevon[axis] = on_off;
            return 0;
        }

        public static short dmc_read_sevon_pin(ushort CardNo, ushort axis)
        {
            return (short)sevon[axis];
        }

        public static short dmc_write_erc_pin(ushort CardNo, ushort axis, ushort sel)
        {
            erc[axis] = sel;
            return 0;
        }

        /// <summary>
        /// Reports ORG (bit 4) at position 0; the simulated machine has no other axis signals.
        /// </summary>
        public static uint dmc_axis_io_status(ushort CardNo, ushort axis)
        {
            return position[axis] == 0 ? 1u << 4 : 0;
        }

        public static short dmc_set_home_profile_unit(ushort CardNo, ushort axis, double Low_Vel, double High_Vel, double Tacc, double Tdec)
        {
            // Ignores its arguments; the real call sets the homing speeds and acceleration.
            return 0;
        }

        public static short dmc_set_homemode(ushort CardNo, ushort axis, ushort home_dir, double vel_mode, ushort mode, ushort EZ_count)
        {
            homeResult[axis] = 0;
            return 0;
        }

        public static short dmc_home_move(ushort CardNo, ushort axis)
        {
            // Finishes at once, with no motion or origin search; the real call only starts homing
            // and returns while it runs.
            jogging[axis] = false;
            position[axis] = 0;
            encoder[axis] = 0;
            homeResult[axis] = 1;
            return 0;
        }

        public static short dmc_get_home_result(ushort CardNo, ushort axis, ref ushort state)
        {
            state = homeResult[axis];
            return 0;
        }

        public static short dmc_set_vector_profile_unit(ushort CardNo, ushort Crd, double Min_Vel, double Max_Vel, double Tacc, double Tdec, double Stop_Vel)
        {
            // Ignores its arguments, so interpolation speeds have no effect here, unlike on the
            // card.
            return 0;
        }

        public static short dmc_line_unit(ushort CardNo, ushort Crd, ushort AxisNum, ushort[] AxisList, double[] Target_Pos, ushort posi_mode)
        {
            crdAxes = AxisList;
            for (int i = 0; i < AxisNum; i++)
                MoveTo(AxisList[i], Target_Pos[i], posi_mode);
            return 0;
        }

        public static short dmc_arc_move_center_unit(ushort CardNo, ushort Crd, ushort AxisNum, ushort[] AxisList, double[] Target_Pos, double[] Cen_Pos, ushort Arc_Dir, int Circle, ushort posi_mode)
        {
            // Goes straight to the end point and ignores the centre, direction and circle count;
            // the real card traces an arc.
            return dmc_line_unit(CardNo, Crd, AxisNum, AxisList, Target_Pos, posi_mode);
        }

        public static short dmc_arc_move_radius_unit(ushort CardNo, ushort Crd, ushort AxisNum, ushort[] AxisList, double[] Target_Pos, double Arc_Radius, ushort Arc_Dir, int Circle, ushort posi_mode)
        {
            // Ignores the radius in the same way, while the real card follows the arc it defines.
            return dmc_line_unit(CardNo, Crd, AxisNum, AxisList, Target_Pos, posi_mode);
        }

        /// <summary>
        /// Interpolated moves end at once, so a coordinate system is done unless one of its axes jogs.
        /// </summary>
        public static short dmc_check_done_multicoor(ushort CardNo, ushort Crd)
        {
            if (crdAxes != null)
                foreach (var axis in crdAxes)
                    if (jogging[axis])
                        return 0;
            return 1;
        }

        public static short dmc_conti_open_list(ushort CardNo, ushort Crd, ushort AxisNum, ushort[] AxisList)
        {
            crdAxes = AxisList;
            contiSegments.Clear();
            return 0;
        }

        public static short dmc_conti_set_profile_unit(ushort CardNo, ushort Crd, double Min_Vel, double Max_Vel, double Tacc, double Tdec, double Stop_Vel)
        {
            return 0;
        }

        public static short dmc_conti_line_unit(ushort CardNo, ushort Crd, ushort AxisNum, ushort[] AxisList, double[] Target_Pos, ushort posi_mode, int mark)
        {
            contiSegments.Add(Tuple.Create(Target_Pos, posi_mode));
            return 0;
        }

        public static short dmc_conti_arc_move_center_unit(ushort CardNo, ushort Crd, ushort AxisNum, ushort[] AxisList, double[] Target_Pos, double[] Cen_Pos, ushort Arc_Dir, int Circle, ushort posi_mode, int mark)
        {
            return dmc_conti_line_unit(CardNo, Crd, AxisNum, AxisList, Target_Pos, posi_mode, mark);
        }

        public static short dmc_conti_start_list(ushort CardNo, ushort Crd)
        {
            foreach (var segment in contiSegments)
                dmc_line_unit(CardNo, Crd, (ushort)crdAxes.Length, crdAxes, segment.Item1, segment.Item2);
            contiSegments.Clear();
            return 0;
        }

        public static short dmc_conti_close_list(ushort CardNo, ushort Crd)
        {
            contiSegments.Clear();
            return 0;
        }

        public static short dmc_set_ltc_mode(ushort CardNo, ushort axis, ushort ltc_logic, ushort ltc_mode, double filter)
        {
            latchLogic[axis] = ltc_logic;
            return 0;
        }

        public static short dmc_reset_latch_flag(ushort CardNo, ushort axis)
        {
            latchFlag[axis] = 0;
            return 0;
        }

        public static short dmc_get_latch_flag(ushort CardNo, ushort axis)
        {
            return (short)latchFlag[axis];
        }

        public static int dmc_get_latch_value(ushort CardNo, ushort axis)
        {
            return latchValue[axis];
        }

        static int ToPulse(ushort axis, double units)
        {
            return (int)Math.Round(units * equiv[axis]);
        }

        /// <summary>
        /// Ends a move at once at its target (posi_mode 0 relative, 1 absolute); an armed latch
        /// whose signal is active records the encoder count there.
        /// </summary>
        static void MoveTo(ushort axis, double target, ushort posi_mode)
        {
            int pulse = ToPulse(axis, target) + (posi_mode == 0 ? position[axis] : 0);
            position[axis] = pulse;
            encoder[axis] = pulse;
            if (latchLogic[axis] == LatchSignals[axis])
            {
                latchValue[axis] = encoder[axis];
                latchFlag[axis] = 1;
            }
        }
    }
}
