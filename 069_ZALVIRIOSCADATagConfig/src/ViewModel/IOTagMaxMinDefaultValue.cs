/*
 * Sets default raw and engineering bounds for a tag in the constructor, based on its DataType, and
 * stores them as objects in four public fields. Two separate if-chains are evaluated. Each data
 * type matches at most one branch across both chains. Any type matched by neither chain leaves all
 * four fields null.
 */
using ZALVIRIO.SCADA.IOCore.Tag;
using System;

namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    public class IOTagMaxMinDefaultValue
    {

        public object MaxValue;
        public object MinValue;

        public object MaxEngineerValue;
        public object MinEngineerValue;

        /// <summary>
        /// Shared by the 32/64-bit integer branch and the SGIN/FLOAT branch, so changing it moves
        /// both.
        /// </summary>
        private int _maxValueDefault = 100000;
        private int _minValueDefault = -100000;

        public IOTagMaxMinDefaultValue(DataType dataType)
        {
            // Only this branch stores the engineering bounds as boxed ints; every other branch
            // stores strings, so readers must handle both.
            if (dataType == DataType.DWORD || dataType == DataType.INT || dataType == DataType.LONG || dataType == DataType.LONGLONG)
            {
                MaxValue = _maxValueDefault.ToString();
                MaxEngineerValue = _maxValueDefault;

                MinValue = _minValueDefault.ToString();
                MinEngineerValue = _minValueDefault;
            }
            else if (dataType == DataType.SBYTE)
            {
                MaxValue = ((sbyte)127).ToString();
                MaxEngineerValue = ((sbyte)127).ToString();

                MinValue = ((sbyte)-128).ToString();
                MinEngineerValue = ((sbyte)-128).ToString();
            }
            else if (dataType == DataType.SHORT)
            {
                MaxValue = ((short)32767).ToString();
                MaxEngineerValue = ((short)32767).ToString();

                MinValue = ((short)-32768).ToString();
                MinEngineerValue = ((short)-32768).ToString();
            }

            // Not chained to the branches above, so it is still evaluated after them, but none of
            // its types overlap theirs.
            if (dataType == DataType.BYTE)
            {
                MaxValue = ((byte)255).ToString();
                MaxEngineerValue = ((byte)255).ToString();

                MinValue = ((byte)0).ToString();
                MinEngineerValue = ((byte)0).ToString();
            }
            else if (dataType == DataType.USHORT)
            {
                MaxValue = ((ushort)65535).ToString();
                MaxEngineerValue = ((ushort)65535).ToString();

                MinValue = ((ushort)0).ToString();
                MinEngineerValue = ((ushort)0).ToString();
            }
            else if (dataType == DataType.SGIN || dataType == DataType.FLOAT)
            {
                MaxValue = _maxValueDefault.ToString();
                MaxEngineerValue = _maxValueDefault.ToString();

                // The minimum is 0 here, so SGIN and FLOAT default to the range 0 to 100000, e.g.
                // MaxValue "100000" and MinValue "0".
                MinValue = (0U).ToString();
                MinEngineerValue = (0U).ToString();
            }

            else if (dataType == DataType.DATE)
            {
                // DateTime.ToString uses the current culture, so the stored text differs between
                // machine locales.
                MaxValue = DateTime.MaxValue.ToString();
                MaxEngineerValue = DateTime.MaxValue.ToString();

                MinValue = DateTime.MinValue.ToString();
                MinEngineerValue = DateTime.MinValue.ToString();
            }
        }
    }
}
