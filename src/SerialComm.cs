/*
 * Wraps a SerialPort with one stop bit, no parity and configurable data bits, and reports incoming
 * bytes as UTF-8 text through SerialPortEvent. The constructor only stores the name and baud rate;
 * the port is opened by OpenSerialPort, or on demand by Send and Wirte. Send and Wirte catch every
 * exception without reporting it.
 */
using Yoga.Common;
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;

namespace Emotion
{
    public class SerialComm
    {
        /// <summary>
        /// Both defaults are overwritten by the constructor arguments.
        /// </summary>
        public string PortName = "COM1";
        public int BaudRate = 19200;
        private SerialPort _com;
        public SerialComm(string port, int baud)
        {
            _com = new SerialPort();
            PortName = port;
            BaudRate = baud;
        }

        /// <summary>
        /// 调用接口
        /// </summary>
        /// <param name="str"></param>
        public delegate void serialPortDelegate(string str);//处理串口接受数据的参数委托类型          
        /// <summary>
        /// DataReceived runs on a thread owned by the serial port, so handlers run there and not on
        /// the UI thread.
        /// </summary>
        public event serialPortDelegate SerialPortEvent;

        /// <summary>
        /// Returns true only when Open succeeded; a failure notifies with the port name and the
        /// exception message and returns false.
        /// </summary>
        public bool OpenSerialPort(int DataBits = 8)
        {
            bool ret = false;
            try
            {
                // An open port is closed and replaced by a new SerialPort. A closed one is opened
                // again as it is, so Receive is taken off before it is added: it stays bound once.
                if (_com.IsOpen)
                {
                    _com.Close();
                    _com = new SerialPort();
                }

                _com.BaudRate = BaudRate;
                _com.PortName = PortName;
                _com.DataBits = DataBits;//数据位八位
                _com.StopBits = StopBits.One;//停止位1位，无校验位
                _com.Parity = Parity.None;
                _com.DataReceived -= new SerialDataReceivedEventHandler(Receive);
                _com.DataReceived += new SerialDataReceivedEventHandler(Receive);
                _com.Open();

                ret = true;
            }
            catch (Exception ex)
            {
                ret = false;
                Util.Notify(PortName + "打开失败" + ex.Message, true);
            }
            return ret;
        }

        public bool IsOpen
        {
            get { return _com.IsOpen; }
        }


        /// <summary>
        /// 发送扫描指令的时候，判断端口有没有关闭
        /// 1、如果端口关闭了，就重新开启，再发送扫描指令
        /// 2、如果端口一直开着，就直接发送扫描指令
        /// </summary>
        /// <param name="str"></param>
        public void Send(string str)
        {
            // WriteLine appends the port's NewLine to str; a port that will not open leaves the
            // data unsent with no error.
            try
            {
                if (!IsOpen)
                {
                    OpenSerialPort();
                }
                if (_com.IsOpen)
                {
                    _com.WriteLine(str);   //串口发送数据
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same reopen-on-demand rule as Send, but writes str without a line ending.
        /// </summary>
        public void Wirte(string str)
        {
            try
            {
                if (!_com.IsOpen)
                {
                    OpenSerialPort();
                }
                if (_com.IsOpen)
                {
                    _com.Write(str);   //串口发送数据
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 接收返回值data 进入缓存buffer,在通过接口函数传递出去
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                //有没有数据
                if (_com.IsOpen)
                {
                    // Reads whatever is buffered, up to ReadBufferSize bytes, so one device reply
                    // may arrive split over several events, each passed on as it is.
                    byte[] buffer = new byte[_com.ReadBufferSize];
                    int count = _com.Read(buffer, 0, buffer.Length);
                    string tempStr = System.Text.Encoding.UTF8.GetString(buffer, 0, count); //接收设备返回值

                    if (SerialPortEvent != null)
                        SerialPortEvent(tempStr);
                }

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 获取所有的串口号
        /// </summary>
        public string[] FindProt()
        {
            // Returns the names the system reports at the moment of the call; the result can be
            // empty.
            string[] strArr = SerialPort.GetPortNames();
            return strArr;
        }


        /// <summary>
        /// 关闭串口  
        /// </summary>
        public void Dispose()
        {
            // Only closes the port; Receive stays attached, and OpenSerialPort can open the same
            // object again.
            if (_com.IsOpen)
            {
                _com.Close();
            }
        }
    }
}
