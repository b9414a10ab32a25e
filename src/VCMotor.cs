/*
 * Controls one voice-coil Z axis over two channels: a serial link that writes and reads numbered
 * registers, and motion-controller outputs and inputs that select a preset position and report
 * arrival. Init must run first, as it stores the controller and side index, opens the port and
 * hooks ReceEvent to incoming text. The side index picks the output addresses, input names and
 * parameter set used. Replies are handled in ReceEvent, which updates actPos and IsWriteDataOK,
 * while the bRead flag keeps the read methods silent during WriteVcmInitData.
 */
using System;
using System.Threading;
using System.Collections.Generic; using System.Linq; using System.Text;
using Yoga.Common;

namespace Emotion
{

    public class VCMotor
    {
        SerialComm SerialCom;
        MotionControl MC;
        public bool IsWriteDataOK { get; set; } = false;

        public bool IsConnect { get; set; }

        public bool IsHomeComplete { get; set; }

        public double actPos { get; set; }
        /// <summary>
        /// Side index: 0 selects the left addresses, inputs and messages, and any other value
        /// selects the right ones; it also indexes MCFactory.Instance.ListStaParams.
        /// </summary>
        int sta = 0;
        /// <summary>
        /// Cleared while WriteVcmInitData sends parameters, so each read request method sends
        /// nothing until it is set again.
        /// </summary>
        bool bRead = true;
        /// <summary>
        /// Holds a V or R reply that has not yet reached its '\r', to be put in front of the next
        /// received text.
        /// </summary>
        string recePart = "";
        /// <summary>
        /// Most methods use SerialCom or MC and need this to have run first. IsConnect records
        /// whether the port was open right after opening and is not updated again in this class.
        /// </summary>
        public void Init(MotionControl mc,string port, int baud, int sta)
        {
            this.MC = mc;
            this.sta = sta;
            this.SerialCom = new SerialComm(port, baud);

            this.SerialCom.OpenSerialPort(8);
            IsConnect = this.SerialCom.IsOpen;
            this.SerialCom.SerialPortEvent += ReceEvent;
        }

        public void ReceEvent(string msg)
        {
            // A reply that the link cut in two is put back together from the piece kept below.
            msg = recePart + msg;
            recePart = "";
            // Any text containing ok is taken as an acknowledgement, and nothing in it is parsed.
            if (msg != null && msg.Length > 0)
            {
                //处理以获取的数据
                if (msg.Contains("ok"))
                {
                    //Accepted接收
                }
                else
                {
                    // The first character picks the reply type: only V/v and R/r replies are
                    // parsed, and any other reply is dropped.
                    string str = msg.Substring(0, 1);
                    if ("VvRr".Contains(str) && msg.IndexOf('\r') < 0)
                    {
                        recePart = msg;
                        return;
                    }
                    if (str.Contains("V") || str.Contains("v"))
                    {
                        //获取位置信息mm
                        int iend = msg.IndexOf('\r');
                        // Assumes the reply has a two-character prefix. It ends in '\r', as a reply
                        // without one waits above for the rest.
                        string strpos = msg.Substring(2, iend - 2);
                        // For example, "v 12500\r" gives 12500, which is rounded to a whole number
                        // and divided by 1000 to give 12.5.
                        actPos = Math.Round(Convert.ToDouble(strpos));
                        actPos /= 1000;
                    }
                    else if (str.Contains("R") || str.Contains("r"))
                    {
                        //获取位置信息mm
                        int iend = msg.IndexOf('\r');
                        string strpos = msg.Substring(2, iend - 2);
                        var readVal = Math.Round(Convert.ToDouble(strpos));
                        tagAxisZParam vcParam = MCFactory.Instance.ListStaParams[sta].ZParams;
                        // Confirms the write by comparing a read-back value against 待机位 in
                        // micrometres, cut to a whole number as WriteVcmInitData writes it. For
                        // example, 12.5 mm gives 12500.
                        if (readVal == (int)(vcParam.待机位 * 1000))
                        {
                            string strName = sta == 0 ? "左" : "右";
                            Yoga.Common.Util.Notify(strName + "音圈数据写入成功", false);
                            // IsWriteDataOK is set only here in this class, on a matching R reply;
                            // WriteVcmInitData does not set it itself.
                            IsWriteDataOK = true;
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Sends "i &lt;addr&gt; &lt;val&gt;" followed by a newline; for example, WriteVcm("r4",
        /// 12500) sends "i r4 12500".
        /// </summary>
        public void WriteVcm(string addr, int val)
        {
            string str = string.Format("i {0} {1}\n", addr, val);
            SerialCom.Wirte(str);
        }

        public void ReadVcm(int addr)
        {
            if (bRead)
            {
                // addr is written in decimal after the r0x prefix, so ReadVcm(17) sends "i r0x17".
                // ReadVcmDatas, by contrast, formats the number as hex.
                string str = string.Format("i r0x{0}\n", addr);
                if (SerialCom != null)
                    SerialCom.Wirte(str);
            }
            

        }

        public void ReadVcmDatas()
        {
            if (bRead)
            {
                // Requests registers 4 to 25, the 22 that WriteVcmInitData fills, in hex form such
                // as r0xa for 10. With 20 ms between requests, the loop blocks for about 440 ms.
                for (int i = 4; i <= 25; i++)
                {
                    //获取内存值
                    string str = string.Format("g r0x{0:x}\n", i);
                    SerialCom.Wirte(str);
                    Thread.Sleep(20);
                }
            }
            
        }


        /// <summary>
        /// Returns false without sending anything when the port is missing or closed. True only
        /// means all values were sent; confirmation arrives later through ReceEvent and
        /// IsWriteDataOK.
        /// </summary>
        public bool WriteVcmInitData()
        {

            if (SerialCom != null && SerialCom.IsOpen)
            {

                bRead = false;
                tagAxisZParam Param = MCFactory.Instance.ListStaParams[sta].ZParams;
                // Entry i goes to register r(i+4), so 待机位 is r4 and 精度取回高度 is r25, and inserting
                // an entry moves every later value to another register. Lengths are scaled by 1000
                // and speeds by 10000, and the int casts truncate, so 1.2349 becomes 1234.
                var vals = new int[]
                {
                    (int)(Param.待机位*1000),
                    (int)(Param.取料位1*1000),
                    (int)(Param.取料位2*1000),
                    (int)(Param.组装高度*1000),

                    (int)(Param.组装慢速长度*1000),
                    (int)(Param.标定位1*1000),
                    (int)(Param.标定位2*1000),

                    //速度*10000
                    (int)(Param.取料上升速度*10000),
                    (int)(Param.取料下降速度*10000),

                    (int)(Param.组装快速*10000),
                    (int)(Param.组装下降慢速*10000),
                    (int)(Param.组装压力*35.7),
                    (int)Param.保压时间,
                    (int)(Param.JOG速度*10000),
                    (int)(Param.组装上升慢速*10000),
                    (int)(Param.抛料高度*1000),
                    Param.压力模式,
                    (int)Param.压力递增时间,
                    (int)(Param.精度组装压力 * 35.7),
                    (int)(Param.精度组装高度 * 1000),
                    (int)(Param.精度取回压力 * 35.7),
                    (int)(Param.精度取回高度 * 1000),
                };

                for (int i = 0; i < vals.Length; i++)
                {
                    string str = string.Format("r{0}", i + 4);
                    WriteVcm(str, vals[i]);
                    Thread.Sleep(20);
                }

                // Reads stay suppressed for a further 50 ms after the last write before bRead is
                // set again.
                Thread.Sleep(50);
                bRead = true;
                return true;
            }
            
            return false;
        }

        public void ReadLogicPos()
        {
            if (bRead)
            {
            string str = "g r0x32\n";
                SerialCom.Wirte(str);
            }
        }
        public void ReadActPos()
        {
            if (bRead)
            {
            string str = "g r0x17\n";
                SerialCom.Wirte(str);
            }
        }
        public void Run(ZPOS zPos)
        {
            // The five code outputs are 32 to 36 on the left side and 38 to 42 on the right.
            // Outputs 37 and 43 are the matching outputs that are raised first and lowered last.
            int[] addr = sta == 0 ? new int[] { 32, 33, 34, 35, 36 } : new int[] { 38, 39, 40, 41, 42 };
            int[] vals = new int[5];

            int outaddr = sta == 0 ? 37 : 43;
            MC.WriteOut(outaddr, 1, 0, false);

            // Each position maps to a five-bit code written in address order; for example, 组装位 is
            // 0,0,1,0,0, which sets only output 34 on the left. Values with no case, such as NONE,
            // keep the all-zero code of 待机位.
            switch (zPos)
            {
                case ZPOS.回零:
                    vals = new[] { 0, 1, 1, 0, 0 }; break;
                case ZPOS.待机位:
                    vals = new[] { 0, 0, 0, 0, 0 }; break;
                case ZPOS.取料位1:
                    vals = new[] { 1, 0, 0, 0, 0 }; break;
                case ZPOS.标定取料位:
                    vals = new[] { 0, 1, 0, 0, 0 }; break;
                case ZPOS.组装位:
                    vals = new[] { 0, 0, 1, 0, 0 }; break;
                case ZPOS.标定下相机位:
                    vals = new[] { 0, 0, 0, 1, 0 }; break;
                case ZPOS.抛料位:
                    vals = new[] { 1, 1, 0, 1, 0 }; break;
                case ZPOS.标定放回取料位:
                    vals = new[] { 0, 0, 0, 0, 1 }; break;
                case ZPOS.标定组装位:
                    vals = new[] { 1, 0, 0, 1, 0 }; break;
                case ZPOS.标定取回位:
                    vals = new[] { 0, 1, 0, 1, 0 }; break;
                case ZPOS.连续向上:
                    vals = new[] { 1, 0, 1, 0, 0 }; break;
                case ZPOS.连续向下:
                    vals = new[] { 1, 1, 0, 0, 0 }; break;
                case ZPOS.产品组装位到待机位:
                    vals = new[] { 1, 1, 1, 0, 0 }; break;
                default:
                    break;
            }

            for (int i = 0; i < 5; i++)
            {
                MC.WriteOut(addr[i], vals[i], 0, false);
            }
            // The code outputs are held for 10 ms before output 37 or 43 drops back to 0.
            Thread.Sleep(10);
            MC.WriteOut(outaddr, 0, 0, false);
        }

        /// <summary>
        /// Sets the same output, 37 or 43, to 1 that Run raises first, and does not lower it again.
        /// </summary>
        public void Stop()
        {
            //电机停止
            int outaddr = sta == 0 ? 37 : 43;
            MC.WriteOut(outaddr, 1, 0, false);

        }

        public bool Arrive(ZPOS zPos, double pos = -999)
        {
            bool b = false;

            // Arrival is read from three named in-position inputs for this side, not from the
            // serial position.
            var b0 = sta == 0 ? MC.McInputs["左升降到位0"].Status : MC.McInputs["右升降到位0"].Status;
            var b1 = sta == 0 ? MC.McInputs["左升降到位1"].Status : MC.McInputs["右升降到位1"].Status;
            var b2 = sta == 0 ? MC.McInputs["左升降到位2"].Status : MC.McInputs["右升降到位2"].Status;


            string str2 = zPos.ToString();

            if (zPos == ZPOS.回零)
            {
                return b0 && b1 && b2;
            }
            else if (ZPOS.待机位 == zPos)
            {
                //待机位
                return b0 && !b1 && !b2;
            }
            else if (ZPOS.取料位1 == zPos)
            {
                //取料位
                return !b0 && b1 && !b2;
            }
            
            else if (ZPOS.标定取料位 == zPos)
            {
                // This pattern is the same as the one for 抛料位 below, so the inputs cannot tell
                // these two positions apart. 组装位, 标定组装位 and 标定取回位 likewise share one pattern, as
                // do 待机位 and 产品组装位到待机位.
                return b0 && b1 && !b2;
            }
            else if (ZPOS.组装位 == zPos)
            {
                return !b0 && !b1 && b2;
            }
            else if (ZPOS.标定下相机位 == zPos)
            {
                return b0 && !b1 && b2;
            }
            else if (ZPOS.抛料位 == zPos)
            {
                //抛料位 取料位 上
                return b0 && b1 && !b2;
            }
            else if (ZPOS.标定组装位 == zPos)
            {
                //标定组装-2-组装上
                return !b0 && !b1 && b2;
            }
            else if (ZPOS.标定取回位 == zPos)
            {
                //标定带入镜片取回
                return !b0 && !b1 && b2;
            }
            else if (ZPOS.标定放回取料位 == zPos)
            {
                return !b0 && b1 && b2;
            }
            else if (ZPOS.产品组装位到待机位 == zPos)
            {
                //产品完成退回待机
                return b0 && !b1 && !b2;
            }
            else
            {
                // Positions with no branch above, such as 连续向上, 连续向下 and NONE, reach this branch
                // with b still false and return false.
                if (b && pos > -999)
                {
                    var diff = actPos - pos;
                    if (Math.Abs(actPos) > 0.1)
                    {
                        string msg = string.Format("{0}-{1}到达位置{2:f3}与实际反馈位置{3:f3}异常",
                            sta == 0 ? "左Z轴" : "右Z轴", str2, pos, actPos);
                        Yoga.Common.Util.Notify(msg, true);
                        b = false;
                    }
                }
            }
            return b;
        }

        public bool OnWaitArrive(ZPOS zPos)
        {
            // There is no timeout: the loop polls about every millisecond and returns only once
            // Arrive is true. For a position that Arrive never reports, the calling thread stays
            // here.
            while (true)
            {
                Thread.Sleep(1);
                if (Arrive(zPos))
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// 关闭音圈串口
        /// </summary>
        public void Close()
        {
            if (SerialCom != null)
                SerialCom.Dispose();
        }
    }
}
