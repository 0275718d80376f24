/*
 * Computes default lower and upper bounds for a tag from its `DataType`. Both the raw bounds and
 * the engineering bounds are set to the same text. Most types take their bounds from the .NET
 * type's `MaxValue` and `MinValue` converted with `ToString`. `Double` uses fixed literal strings.
 * Types with no branch, such as `Bool`, `String` and `Dynamic`, leave all four fields null.
 */
using System;
using System.Windows;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
   public class IOTagMaxMinDefaultValue
    {
       /// <summary>
       /// 结束值
       /// </summary>
       public Object MaxValue;

       /// <summary>
       /// 起始值
       /// </summary>
       public Object MinValue;

        /// <summary>
        ///结束工程值
        /// </summary>
        public Object MaxEngineerValue;

        /// <summary>
        ///起始工程值
        /// </summary>
        public Object MinEngineerValue;
       
       #region 默认值
      
       private int _maxValueDefault = 100000;

       private int _minValueDefault = -100000;
       #endregion 默认值
       /// <summary>
       /// 拥有默认值的构造函数
       /// </summary>
       /// <param name="dataType"></param>
       public IOTagMaxMinDefaultValue(DataType dataType)
       {
           // The checks are independent ifs, but only one can match, since `dataType` holds a
           // single value.
           if (dataType == DataType.Int32)
           {
                // `ToString` uses the current culture. For `Int32` this gives "2147483647" and
                // "-2147483648".
                this.MaxValue = Int32.MaxValue.ToString();
                this.MaxEngineerValue = Int32.MaxValue.ToString();
                this.MinValue = Int32.MinValue.ToString();
                this.MinEngineerValue = Int32.MinValue.ToString();

           }
           if (dataType == DataType.Int64)
           {
                this.MaxValue = Int64.MaxValue.ToString();
                this.MaxEngineerValue = Int64.MaxValue.ToString();
                this.MinValue = Int64.MinValue.ToString();
                this.MinEngineerValue = Int64.MinValue.ToString();
           }
           if (dataType == DataType.Float)
           {
                // The `Single` bounds are in exponent notation, and their decimal separator
                // follows the current culture.
                this.MaxValue = Single.MaxValue.ToString();
                this.MaxEngineerValue = Single.MaxValue.ToString();
                this.MinValue = Single.MinValue.ToString();
                this.MinEngineerValue = Single.MinValue.ToString();
           }
           if (dataType == DataType.Double)
           {
                // Fixed text, always with a period. The max string is shorter than the exact
                // `Double.MaxValue`, so it parses to a value slightly below it. The min string
                // equals `Double.MinValue` exactly.
                this.MaxValue = "1.79769313486230E+308";
                this.MaxEngineerValue = "1.79769313486230E+308";
                this.MinValue = "-1.7976931348623157E+308";
                this.MinEngineerValue = "-1.7976931348623157E+308";
           }
           if (dataType == DataType.SByte)
           {
               this.MaxValue = SByte.MaxValue.ToString();
                this.MaxEngineerValue = SByte.MaxValue.ToString();
               this.MinValue = SByte.MinValue.ToString();
                this.MinEngineerValue = SByte.MinValue.ToString();
           }
           if (dataType == DataType.Int16)
           {
               this.MaxValue = Int16.MaxValue.ToString();
                this.MaxEngineerValue = Int16.MaxValue.ToString();
               this.MinValue = Int16.MinValue.ToString();
                this.MinEngineerValue = Int16.MinValue.ToString();
           }
           // The unsigned types (`Byte`, `UInt16`, `UInt32`, `ULong`) all get a lower bound of
           // "0".
           if (dataType == DataType.Byte)
           {
               this.MaxValue = Byte.MaxValue.ToString();
                this.MaxEngineerValue = Byte.MaxValue.ToString();
               this.MinValue = Byte.MinValue.ToString();
                this.MinEngineerValue = Byte.MinValue.ToString();
           }
           if (dataType == DataType.UInt16)
           {
               this.MaxValue = UInt16.MaxValue.ToString();
                this.MaxEngineerValue = UInt16.MaxValue.ToString();
               this.MinValue = UInt16.MinValue.ToString();
                this.MinEngineerValue = UInt16.MinValue.ToString();
           }
           if (dataType == DataType.UInt32)
           {
               this.MaxValue = UInt32.MaxValue.ToString();
                this.MaxEngineerValue = UInt32.MaxValue.ToString();
               this.MinValue = UInt32.MinValue.ToString();
                this.MinEngineerValue = UInt32.MinValue.ToString();
           }
           if (dataType == DataType.ULong)
           {
               this.MaxValue = UInt64.MaxValue.ToString();
                this.MaxEngineerValue = UInt64.MaxValue.ToString();
               this.MinValue = UInt64.MinValue.ToString();
                this.MinEngineerValue = UInt64.MinValue.ToString();
           }
           if (dataType == DataType.DateTime)
           {
               // Dates are formatted with the current culture's date and time pattern, so the text
               // differs between machines.
               this.MaxValue = DateTime.MaxValue.ToString();
                this.MaxEngineerValue = DateTime.MaxValue.ToString();
               this.MinValue = DateTime.MinValue.ToString();
                this.MinEngineerValue = DateTime.MinValue.ToString();
           }
       }
    }
}
