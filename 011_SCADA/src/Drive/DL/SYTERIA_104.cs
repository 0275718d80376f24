/*
 * Keeps an IEC 60870-5-104 link to a station and turns the frames it pushes into register values.
 * The constructor declares two address areas and tells the link how to cut frames. On connection
 * it sends STARTDT and a station interrogation. From then on, Comm_DataReceived counts incoming
 * I-frames, answers test frames and hands each frame to GetData. GetData picks a decoder by type
 * and cause and passes each value to CreateReg, which updates the listened register with the
 * matching name. The I-frame counters are shared by the receive handler, SendAck and OnScan, and
 * each of them touches the counters only under ackLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.Drive.DL
{
    /// <summary>
    /// Driver for SYTERIA 60870-5-104 over TCP. Values are not polled; they arrive through DataReceived
    /// after a start request and a general interrogation. Telemetry names are 遥测 plus an address in
    /// 16385..24576, and pulse counts are 遥脉 plus an address in 24577..32767.
    /// </summary>
    [DisplayName("SYTERIA-60870-104")]
    [Description("此协议支持国符合网 SYTERIA-60870-104 规约的电表")]
    [DefaultCommWay(typeof(TcpComm), Port = 2404)]
    public class SYTERIA_104: VirtualDevice
    {
        // I-frames received on this link (the N(R) this side sends) and those not yet acknowledged.
        // They are acknowledged with an S-frame after w = 8 of them, or t2 = 10 s after the first.
        private readonly object ackLock = new object();
        private int receivedCount, unackedCount;
        /// <summary>
        /// Set when the unacknowledged count goes from 0 to 1; OnScan measures the 10-second limit
        /// from it.
        /// </summary>
        private DateTime firstUnackedTime;

        /// <summary>
        /// Sets up the areas and framing, sends the start sequence at once if the link is already
        /// up, then subscribes to later connections and to received data. On an open link the
        /// constructor blocks for the one-second pause in SendSubscribe.
        /// </summary>
        public SYTERIA_104(IComm comm, int address=1)
        {
            this.Comm = comm;
            this.TargetDevice = "SYTERIA-60870-104";
            // Telemetry names run from 遥测16385 to 遥测24576, with decimal addresses and one double
            // word per read.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥测",
                AreaDescription = "遥测数据,地址从16385开始",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.DoubleWord,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample= "遥测16385",
                RegRanges= new List<RegRange>() { new RegRange(16385, 24576) },
            });
            // Pulse names run from 遥脉24577 to 遥脉32767; CreateReg uses the same 24576 boundary when
            // it names incoming values.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥脉",
                AreaDescription = "遥测数据,地址从24577开始",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.DoubleWord,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample = "遥脉24577",
                RegRanges = new List<RegRange>() { new RegRange(24577, 32767) },

            });

            // Each frame is cut by first reading the start byte and the length byte, then data[1]
            // more bytes, since the 104 length byte counts the bytes after it. An S-frame, for
            // example, is 0x68 0x04 followed by four bytes.
            comm.ResponseInfos.Add(new ResponseInfo(ResponseType.LengthAndUnknownLength)
            {
                Length = 2,
                ComputeLengthFromData = data => {
                    return data[1];//计算长度
                }
            });

            if (comm.ConnectState == ConnectStates.Connected)
            {//连接成功 发送订阅请求
                SendSubscribe();
            }


            // The handlers are attached after the initial send, so on an already open link the
            // first start sequence comes from the constructor alone.
            comm.Connected += Comm_Connected;
            comm.DataReceived += Comm_DataReceived;

        }

        private void Comm_Connected(object sender, EventArgs e)
        {
            lock (ackLock) receivedCount = unackedCount = 0;//a new link counts from 0
            SendSubscribe();

        }
        /// <summary>
        /// 发送订阅命令
        /// </summary>
        private void SendSubscribe()
        {
            //订阅命令
            List<byte> subscribe = new List<byte>()
            {
                0x68,//启动字
                0x04,//长度 固定值
                0x07,
                0x00,
                0x00,
                0x00,
            };
            // This six-byte U-frame is STARTDT act, which asks the station to begin transferring
            // data.
            Comm.SendBytes(subscribe.ToArray());
            //请求总召唤
            System.Threading.Thread.Sleep(1000);
            // Sent one second after STARTDT, blocking the caller: an I-frame with send and receive
            // numbers 0, type 100 (interrogation command), one object, cause 6 (activation),
            // common address 1, object address 0 and qualifier 20 (station interrogation). The
            // length byte 0x0E counts the 14 bytes after it.
            List<byte> subscribeALLItem = new List<byte>()
            {
                0x68,//启动字
                0x0E,//长度 固定值
                0x00,
                0x00,
                0x00,
                0x00,
                0x64,
                0x01,
                0x06,
                0x00,
                0x01,
                0x00,
                0x00,
                0x00,
                0x00,
                0x14
            };
            Comm.SendBytes(subscribeALLItem.ToArray());
        }





        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            // A frame that throws while being decoded is logged and dropped, and the handler stays
            // attached for later frames.
            try
            {
                var frame = e.ReceivedData;
                if (frame[2] == 0x43)
                {//TESTFR act is answered with TESTFR con
                    Comm.SendBytes(new byte[] { 0x68, 0x04, 0x83, 0x00, 0x00, 0x00 });
                }
                else if ((frame[2] & 0x01) == 0)
                {//I-frame: counted, acknowledged after w of them
                    lock (ackLock)
                    {
                        // N(R) wraps within 15 bits, so after 32767 it returns to 0.
                        receivedCount = (receivedCount + 1) & 0x7FFF;
                        // Only the first frame of a batch starts the 10-second clock.
                        if (unackedCount++ == 0) firstUnackedTime = DateTime.Now;
                        // The eighth unacknowledged I-frame triggers the S-frame, which also
                        // resets the count.
                        if (unackedCount >= 8) SendAck();
                    }
                }
                // Every frame, whether I, S or U, goes on to GetData; the six-byte S and U frames
                // stop at its length check.
                GetData(e.ReceivedData.ToList());
            }
            catch (Exception ex)
            {
                //数据解析失败 log 打印
                ScadaExtersion.PrintTraceError($"{ex}");
            }



        }

        private void GetData(List<byte> body)

        {
            // Frames shorter than 7 bytes, such as the six-byte S and U frames, carry no ASDU and
            // are ignored.
            if (body.Count < 7) return;//长度不足
            // Index 6 is the type identification, 7 the variable structure qualifier and 8 the low
            // byte of the cause. Information objects start at 12, after two cause bytes and two
            // common address bytes.
            byte DUI = 0;
            try { DUI = body[6]; } catch (Exception ex) { }

            // Bit 7 of the qualifier: 1 means one address followed by consecutive values, 0 means
            // each value carries its own address.
            int SQ = body[7] >> 7;//如何解释信息体的第一个地址。
            // The whole byte is compared below, so a cause with the test or negative bit set
            // matches neither 3 nor 20 and is dropped.
            int COT = body[8];

            // Type 13 is a short floating-point measured value and type 15 an integrated total;
            // both are decoded as four value bytes followed by one more byte.
            if (DUI == 13 || DUI == 15)
            {

                List<RegInfo> items = new List<RegInfo>();

                if (COT == 20 || COT == 3)
                {
                    //测量值  /20（响应召唤） 3(主动上传数据) 
                    if (SQ == 1)
                    {//7.2.2.2 用于地址连续信息对象的 SQ = 1 的结构
                        //获取对象地址
                        var addrBody = body.Skip(12).Take(4).ToArray();
                        // Object addresses are three bytes. The fourth byte taken is cleared so
                        // the little-endian read gives only those three: 01 40 00 gives 0x4001 =
                        // 16385.
                        addrBody[3] = 0;
                        int BaseAddr = BitConverter.ToInt32(addrBody.ToArray(), 0);//设备所有测量值 基础地址

                        var objectBodys = body.Skip(15).ToArray();//信息体数据

                        int i = 0;
                        // With SQ = 1, values follow the single address in 5-byte steps (four
                        // value bytes and one quality byte), and the n-th value, counted from 0,
                        // gets address base + n.
                        for (int index = 0; index < objectBodys.Length; index += 5)
                        {
                            int resultAddr = BaseAddr + i;
                            double result = 0;

                            if (DUI == 13)
                            {
                                result = BitConverter.ToSingle(objectBodys, index);
                            }
                            else if (DUI == 15)
                            {
                                result = BitConverter.ToInt32(objectBodys, index);
                            }

                            var _quality = objectBodys[index + 4];
                            CreateReg(items, resultAddr, result);
                            i++;
                        }
                        return;
                    }


                    //非连续到
                    var objectBody = body.Skip(12).ToArray();//信息体数据
                    // Without SQ, each object is 8 bytes for both types: three address bytes, four
                    // value bytes starting at y + 3, and one quality byte at y + 7.
                    var _eachDataLength = 8;
                    if (DUI == 13)
                    {
                        _eachDataLength = 8;

                    }
                    else if (DUI == 15)
                    {
                        _eachDataLength = 8;
                    }


                    // y advances one whole object at a time from index 12 to the end of the frame.
                    for (int y = 0; y < objectBody.Length;)
                    {

                        //获取对象地址
                        var addrBody = objectBody.Skip(y).Take(4).ToArray();
                        addrBody[3] = 0;
                        int RegAddr = BitConverter.ToInt32(addrBody.ToArray(), 0);
                        int quality = 0;
                        double result = 0;
                        if (DUI == 13)
                        {
                            result = BitConverter.ToSingle(objectBody, y + 3);
                            quality = objectBody[y + 7];
                        }
                        else if (DUI == 15)
                        {
                            result = BitConverter.ToInt32(objectBody, y + 3);
                            quality = objectBody[y + 7];

                        }
                        CreateReg(items, RegAddr, result);

                        y += _eachDataLength;
                    }

                    return;

                }

            }
            //遥脉
            else if (DUI == 21)
            {
                if (COT == 20 || COT == 3)
                {
                    // Type 21 (normalised value without quality) is decoded for the same two
                    // causes, 20 and 3.
                    ProcessM_ME_ND_1Data(SQ, body);
                }
            }

        }




        /// <summary>
        /// 处理M_ME_ND_1 编码的数据  遥脉
        /// </summary>
        /// <param name="SQ">解释方式</param>
        /// <param name="body">数据体</param>
        private void ProcessM_ME_ND_1Data(int SQ, List<byte> body)
        {

            // Decodes type 21 objects, which carry two value bytes and no quality byte. Each value
            // is widened from a signed 16-bit number, so 0xFF 0xFF gives -1.
            List<RegInfo> items = new List<RegInfo>();

            if (SQ == 1)
            {
                //获取对象地址
                var addrBody = body.Skip(12).Take(4).ToArray();
                addrBody[3] = 0;
                int BaseAddr = BitConverter.ToInt32(addrBody.ToArray(), 0);//设备所有测量值 基础地址

                // In the SQ = 1 form, each element is a 2-byte signed value, low byte first.
                var objectBodys = body.Skip(15).ToArray();//信息体数据

                int i = 0;

                for (int iobe = 0; iobe < objectBodys.Length; iobe += 2)
                {

                    // The n-th value, counted from 0, gets base + n: base 24577 with three values
                    // gives 24577, 24578 and 24579.
                    int ResultAddr = BaseAddr + i;
                    float result = BitConverter.ToInt16(objectBodys, iobe);
                    CreateReg(items, ResultAddr, result);

                    i++;

                }
                return;
            }

            var objectBody = body.Skip(12).ToArray();//信息体数据
            // Without SQ, each object is 5 bytes: three address bytes followed by the 2-byte value
            // at y + 3.
            var _eachDataLength = 5;
            for (int y = 0; y < objectBody.Length;)
            {

                //获取对象地址
                var addrBody = objectBody.Skip(y).Take(4).ToArray();
                addrBody[3] = 0;
                int DataAddr = BitConverter.ToInt32(addrBody.ToArray(), 0);
                float result = System.BitConverter.ToInt16(objectBody, y + 3);
                CreateReg(items, DataAddr, result);

                y += _eachDataLength;

            }






        }


        /// <summary>
        /// 创建寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="val"></param>
        private void CreateReg(List<RegInfo> items, int addr, double? val)
        {

            // Names a value by its address: above 24576 it becomes 遥脉 plus the address, and from
            // 16385 to 24576 遥测 plus the address. For example, 24577 gives 遥脉24577 and 16390 gives
            // 遥测16390. Addresses of 16384 or less, and null values, change nothing. The
            // listened-register lookup reads the entry just added, which exists whenever the
            // address is above 16384.
            if (val != null)
            {
                if (addr > 24576 && addr > 16384)
                {
                    items.Add(new RegInfo() { Protocol = this, RegName = "遥脉" + addr, Double = val.Value });
                }
                else if (addr > 16384)
                {
                    items.Add(new RegInfo() { Protocol = this, RegName = "遥测" + addr, Double = val.Value });
                }
                // The listened register of that name takes the value.
                if (addr > 16384 && ListenReg.TryGetValue(items[items.Count - 1].RegName, out var listened)) listened.Double = val.Value;

            }

        }



        /// <summary>
        /// S-frame acknowledging every I-frame received: N(R) shifted left by one, low byte first.
        /// Called holding ackLock.
        /// </summary>
        private void SendAck()
        {
            // Example: with 200 frames received, N(R) goes out as 0x90 0x01, which read low byte
            // first is 400, that is, 200 shifted left by one.
            unackedCount = 0;
            Comm.SendBytes(new byte[] { 0x68, 0x04, 0x01, 0x00, (byte)(receivedCount << 1), (byte)(receivedCount >> 7) });
        }

        protected override bool OnScan()
        {
            // The 10-second limit is checked only here. An acknowledgment still owed for fewer
            // than 8 frames therefore goes out at the first scan that comes at least 10 s after
            // the first of them.
            lock (ackLock) if (unackedCount > 0 && DateTime.Now - firstUnackedTime >= TimeSpan.FromSeconds(10)) SendAck();//t2 ran out
            return base.OnScan();
        }

        /// <summary>
        /// Writes send nothing to the station and always report success.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return new ExecuteResult<bool>() { IsSucceed = true };
        }




    }



    class SYTERIA_104Message : BaseMessage
    {
        private List<SYTERIA104DataItem> SYTERIA104Datas;
        public SYTERIA_104Message(BaseProtocol protocol, RegArea regArea) : base(protocol, regArea)
        {


        }

        public override void Decoding(List<byte> responseMsg)
        {
            throw new NotImplementedException();
        }
    }

    class SYTERIA104DataItem
    {
        public double Value { get; set; }
        public bool IsGood { get; set; }


    }

}
