/*
 * Declares a contract with a TitleEnum title, a list of DataType values, a converter mode, and
 * Init and bool-returning Save methods.
 */
using ZALVIRIO.SCADA.IOCore.Tag;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IOConfig
{
    public interface IValueChange
    {
        TitleEnum Title { get; set; }

        List<DataType> UnShowType { get; set; }
        IoDataConverterMode ConverterModel { get; set; }
        void Init();
        bool Save();
    }
    public enum TitleEnum
    {
        /// <summary>
        /// Values count up from 0, so BCD8421 is 5.
        /// </summary>
        无转换=0,
        开方,
        线性,
        值表,
        表达式,
        BCD8421,
    };
}
