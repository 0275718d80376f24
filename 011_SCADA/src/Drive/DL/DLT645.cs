/*
 * Reads values from DL/T645-2007 electricity meters over a serial link, one request per point.
 * OnBeforeScan puts each requested name found in the FuntionCode table into ListenReg. Each OnScan
 * then walks ListenReg, and for every point ReadPointValue sends a frame that CreateCommand builds
 * from MeterAddress and the point's four identifier bytes. It checks the reply's checksum and
 * turns the offset BCD data into a double. MeterAddress is shared by every request and must hold
 * 12 digits before the first scan; writes report false and range reads give null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.Drive.DL
{
    /// <summary>
    /// The default link is 9600 baud, 8 data bits, even parity and one stop bit. The class keeps a
    /// 12-digit meter address and a fixed table mapping each readable point name to its data
    /// identifier, the number of value bytes in the reply and its decimal places.
    /// </summary>
    [DisplayName("DL/T645-2007")]
    [Description("此协议支持国符合网 DL/L645-2007 规约的电表")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.One)]
    public class DLT645 : BaseProtocol
    {
        /// <summary>
        /// 表号
        /// </summary>
        public string MeterAddress { get; set; }

        /// <summary>
        /// 可读的点名（FuntionCode 的键）
        /// </summary>
        public List<string> PointNames => FuntionCode.Keys.ToList();

        /// <summary>
        /// 功能码
        /// </summary>
        private Dictionary<string, DLT645DetectionItem> FuntionCode { get; } = new Dictionary<string, DLT645DetectionItem>()
         {
                   {
                "当前组合有功总电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,00,00} // 低位 在前高位在后
                }
             },

                 {
                "当前组合有功费率1电能",
                new DLT645DetectionItem()
                {
                  ByteCount = 4,
                   DecimalPlaces = 2,
                 FunctionCode= new List<byte>() {00,00,01,00}
                }
             },
                   {
                "当前组合有功费率2电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,02,00}
                }
             },
                   {
                "当前组合有功费率3电能",
                new DLT645DetectionItem()
                {
                    ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,03,00}
                }
             },
                   {
                "当前组合有功费率4电能",
                new DLT645DetectionItem()
                { ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,04,00}
                }
             },
                   {
                "当前组合有功费率5电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,05,00}

                }
             },
                   {
                "当前组合有功费率6电能",
                new DLT645DetectionItem()
                {
                 ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,06,00}
                }
             },
                   {
                "当前组合有功费率7电能",
                new DLT645DetectionItem()
                {
                    ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,07,00}
                }
             },
                   {
                "当前组合有功费率8电能",
                new DLT645DetectionItem()
                { ByteCount = 4,
                   DecimalPlaces = 2,
                    FunctionCode= new List<byte>() {00,00,08,00}
                }
             },
                   {
                "上1结算日组合有功总电能",
                new DLT645DetectionItem()
                {
                    ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,00,01}

                }
             },

                 {
                "上1结算日组合有功费率1电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,01,01}
                  }
             },
                   {
                 "上1结算日组合有功费率2电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                FunctionCode= new List<byte>() {00,00,02,01}
                }
             },
                   {
                "上1结算日组合有功费率3电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,03,01}
                }
             },
                   {
                "上1结算日组合有功费率4电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,04,01}
                }
             },
                   {
                "上1结算日组合有功费率5电能",
                new DLT645DetectionItem()
                { ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,05,01}

                }
             },
                   {
                "上1结算日组合有功费率6电能",
                new DLT645DetectionItem()
                {
                    ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,06,01}
                }
             },
                   {
                "上1结算日组合有功费率7电能",
                new DLT645DetectionItem()
                { ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,07,01}
                 }
             },
                   {
                "上1结算日组合有功费率8电能",
                new DLT645DetectionItem()
                {
                   ByteCount = 4,
                   DecimalPlaces = 2,
                   FunctionCode= new List<byte>() {00,00,08,01}
                }
             },

                  {
                "A相电压",
                new DLT645DetectionItem()
                {
                   ByteCount = 2,
                   DecimalPlaces = 1,
                   FunctionCode= new List<byte>() {02,01,01,00}
                }
             },

                 {
                "B相电压",
                new DLT645DetectionItem()
                {
                  ByteCount = 2,
                   DecimalPlaces = 1,
                 FunctionCode= new List<byte>() {02,01,02,00}
                }
             },
                   {
                "C相电压",
                new DLT645DetectionItem()
                {
                   ByteCount = 2,
                   DecimalPlaces = 1,
                   FunctionCode= new List<byte>() {02,01,03,00}
                }
             },

                      {
                "A相电流",
                new DLT645DetectionItem()
                {
                   ByteCount = 3,
                   DecimalPlaces = 3,
                   FunctionCode= new List<byte>() {02,02,01,00}
                }
             },

                 {
                "B相电流",
                new DLT645DetectionItem()
                {
                  ByteCount = 3,
                   DecimalPlaces = 3,
                 FunctionCode= new List<byte>() {02,02,02,00}
                }
             },
                   {
                "C相电流",
                new DLT645DetectionItem()
                {
                   ByteCount = 3,
                   DecimalPlaces = 3,
                   FunctionCode= new List<byte>() {02,02,03,00}
                }
             },

                     {
                "瞬时总有功功率",
                new DLT645DetectionItem()
                {
                   ByteCount = 3,
                   DecimalPlaces = 4,
                   FunctionCode= new List<byte>() {02,03,00,00}
                }
             },

                 {
                "瞬时A相有功功率",
                new DLT645DetectionItem()
                {
                  ByteCount = 3,
                   DecimalPlaces = 4,
                 FunctionCode= new List<byte>() {02,03,01,00}
                }
             },
                   {
                "瞬时B相有功功率",
                new DLT645DetectionItem()
                {
                   ByteCount = 3,
                   DecimalPlaces = 4,
                   FunctionCode= new List<byte>() {02,03,02,00}
                }
             },

            {
                "瞬时C相有功功率",
                new DLT645DetectionItem()
                {
                   ByteCount = 3,
                   DecimalPlaces = 4,
                   FunctionCode= new List<byte>() {02,03,03,00}
                }
             },

                  };
        /// <summary>
        /// Passes a null first argument and the numeric address to the base class and takes the
        /// link from comm. MeterAddress stays unset here, and CreateCommand reads its length and
        /// digits, so it has to be assigned before a scan when this overload is used.
        /// </summary>
        public DLT645(IComm comm, int address = 1) : base(null, address)
        {
            Comm = comm;
            TargetDevice = "DLT645";
        }

        /// <summary>
        /// Runs the numeric constructor with address 0, then brings the meter address to exactly 12
        /// characters. CreateCommand needs that length because it cuts the string into six
        /// two-digit pairs counted back from position 12.
        /// </summary>
        public DLT645(SCADA.Comm.IComm comm, string address) : this(comm, 0)
        {
            // Longer input keeps its first 12 characters; shorter input is padded with leading
            // zeros, so "123" becomes "000000000123".
            if (address.Length >= 12)
            {
                this.MeterAddress = address.Substring(0, 12);
            }
            else
            {

                this.MeterAddress = address.PadLeft(12, '0');
            }
        }
        /// <summary>
        /// Reads every listened point in turn and stores each result in the register's Double. The
        /// keys come from OnBeforeScan, which adds only names present in FuntionCode, so the table
        /// lookup finds an entry. The first point that yields null ends the pass with false: points
        /// read earlier in the same pass keep their new values, and later ones keep their old ones.
        /// </summary>
        protected override bool OnScan()
        {
            foreach (var key in this.ListenReg)
            {
                double? result = ReadPointValue(this.FuntionCode[key.Key]);
                if (result == null)
                    return false;
                key.Value.Double = result.Value;
            }
            return true;

        }


        /// <summary>
        /// 读取类型值
        /// </summary>
        private double? ReadPointValue(DLT645DetectionItem detectionItem)
        {
            // Sends one read request and decodes the reply into a number. No reply, a checksum
            // mismatch, or any exception while reading, indexing or parsing gives null, which
            // OnScan treats as a failed scan.
            List<byte> bytes = null;
            try
            {
                // The first 14 bytes cover the four 0xFE wake-up bytes and the header up to and
                // including the length byte at index 13. The total is then that length plus 2, for
                // the checksum and the 0x16 end byte. A reply with data length 8 (4 identifier
                // bytes plus 4 data bytes) reads 8 + 2 more bytes after the 14.
                bytes = Comm.ReadBytes(CreateCommand(detectionItem.FunctionCode), new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 14, ComputeLengthFromData = data => { return data[13] + 2; } });

                if (bytes == null)
                    return null;
                // The offsets below count from the first 0x68, after the wake-up bytes; a reply
                // whose checksum does not match is rejected.
                bytes = bytes.Skip(4).ToList();
                // The byte just before the final 0x16 must equal the checksum helper's result over
                // every byte from the first 0x68 up to it. CreateCommand uses the same helper when
                // it builds requests.
                if (bytes[bytes.Count - 2] != bytes.Take(bytes.Count - 2).CheckSum())
                    return null;

                // With the wake-up bytes removed, index 0 is the first 0x68, 1 to 6 the address, 7
                // the second 0x68, 8 the control byte, 9 the data length, 10 to 13 the echoed
                // identifier and 14 onward the value.
                var result = bytes[8];

                var source = bytes.Skip(10).Take(4).ToList();

                // Takes the ByteCount value bytes that follow the four identifier bytes.
                var dataSouce = bytes.Skip(14).Take(detectionItem.ByteCount).ToList();

                string strNum = "";
                for (int i = 0; i < dataSouce.Count; i++)
                {
                    // Walks the value bytes from last to first, since the meter sends the lowest
                    // byte first. It removes the 0x33 offset from each byte and writes it as two
                    // hex digits, which for BCD data are two decimal digits. Example for a voltage
                    // (ByteCount 2, DecimalPlaces 1) with wire bytes 0x53 0x55: these become 0x20
                    // 0x22, the reversed text is "2220", and a point inserted one place from the
                    // end gives 222.0.
                    strNum += string.Format("{0:X2}", ((int)dataSouce[detectionItem.ByteCount - i - 1] - 0x33));
                }
                //插入小数点
                strNum = strNum.Insert(strNum.Length - detectionItem.DecimalPlaces, ".");
                // A hex digit A to F in the text makes the parse throw, and the catch turns that
                // into null.
                return double.Parse(strNum);

            }
            catch (Exception ex)
            {

            }
            // Reached after any exception, which is discarded without logging.
            return null;
        }

        /// <summary>
        /// 创建指令
        /// </summary>
        /// <returns></returns>
        private List<byte> CreateCommand(List<byte> functioncode)
        {
            // Builds the read request: 0x68, the six address bytes, a second 0x68, control code
            // 0x11, data length 4, the four offset identifier bytes, a checksum over all of these
            // and the 0x16 end byte, 16 bytes in all.
            List<byte> command = new List<byte>();

            command.Add(0x68);


            // Each step takes the two characters at 10 - i, so pairs go out from the right end of
            // the string, lowest first. The pairs are parsed as hex, so each goes out as one BCD
            // byte: "000000000123" yields 0x23, 0x01, 0x00, 0x00, 0x00, 0x00.
            for (int i = 0; i < MeterAddress.Length; i += 2)
            {
                command.Add(System.Convert.ToByte(MeterAddress.Substring(12 - i - 2, 2), 16));
            }

            command.Add(0x68);

            // 0x11 is the DL/T645-2007 read-data control code, and 0x04 is the data field length,
            // which here holds only the four identifier bytes.
            command.Add(0x11);
            command.Add(0x04);

            //指标1
            List<byte> bto = new List<byte>();
            foreach (var fn in Enumerable.Reverse(functioncode))
            {
                // Every identifier byte is offset by 0x33 on the wire. The table holds the
                // identifiers DI3 first and unoffset; the wire takes DI0 first.
                bto.Add((byte)(fn + 0x33));
            }

            // Example: the A相电压 entry {02,01,01,00} goes out as 0x33, 0x34, 0x34, 0x35.
            command.AddRange(bto);

            // The checksum is taken before the end byte is appended. It therefore covers exactly
            // the bytes from the first 0x68 through the identifier, the same span ReadPointValue
            // checks in replies.
            var sum = command.CheckSum();

            command.Add(sum);
            command.Add(0x16);

            return command;

        }

        /// <summary>
        /// Adds each requested name that FuntionCode knows as a listened register with a Double
        /// view. Unknown names are skipped without error, and the method always returns true. Each
        /// RegInfo gets an empty RegArea and address 0, because the point name alone selects the
        /// request.
        /// </summary>
        public override bool OnBeforeScan(List<string> regNames)
        {
            base.OnBeforeScan(regNames);
            //读取指定的寄存器
            foreach (var x in regNames)
            {
                if (FuntionCode.ContainsKey(x))
                {
                    var dataItem = new RegInfo(this, x, new RegArea(), 0)
                    {
                        Comment = new RegAnnotation() { Annotation = x,ViewType= RegViewType.Double }
                    };
                    this.ListenReg.Add(x, dataItem);
                }
            }
            return true;
        }

        /// <summary>
        /// Answers only for one exact point name, returning a one-entry map; any other text,
        /// including a range, gives null. Unlike OnBeforeScan, the annotation here sets no view
        /// type.
        /// </summary>
        public override Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {

            if (FuntionCode.ContainsKey(regNameRange))
            {
                Dictionary<string, RegInfo> dt = new Dictionary<string, RegInfo>();

                var dataItem = new RegInfo(this, regNameRange, new RegArea(), 0) { Comment = new RegAnnotation() { Annotation = regNameRange } };
                dt.Add(regNameRange, dataItem);
                return dt;
            }

            return null;
        }

        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {

            return base.ReadNReg(regName, length);
        }
        /// <summary>
        /// Meters are not written: every call returns false through its conversion to
        /// ExecuteResult&lt;bool&gt;.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {

            return false;
        }

        /// <summary>
        /// Range reads give null; values reach registers only through OnScan.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }

        /// <summary>
        /// Requests do not pass through this path; ReadPointValue sends them straight through Comm.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd)
        {

            return null;
        }

    }


    /// <summary>
    /// One readable point: the identifier sent in the request, the number of value bytes in the
    /// reply and where the decimal point falls. Energy entries use 4 bytes and 2 places, voltages 2
    /// and 1, currents 3 and 3, and power 3 and 4.
    /// </summary>
    class DLT645DetectionItem
    {
        /// <summary>
        /// 小数位数
        /// </summary>
        public int DecimalPlaces { get; set; }
        /// <summary>
        /// 字节数
        /// </summary>
        public int ByteCount { get; set; }

        /// <summary>
        /// The four identifier bytes in table order, without the 0x33 offset; CreateCommand
        /// reverses and offsets them.
        /// </summary>
        public List<byte> FunctionCode { get; set; }
    }
}
