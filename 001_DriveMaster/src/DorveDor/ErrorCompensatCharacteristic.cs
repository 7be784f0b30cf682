/*
 * Holds the setup values of an error-compensation curve and the curve table built from them. The
 * table is null until GenerateData fills it from the point count and spacing; the other values are
 * plain settings with defaults, such as 10 points spaced 5 apart.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;

namespace DorveDor
{
    public sealed class ErrorCompensatCharacteristic
    {
        /// <summary>
        /// 属性：ErrorCompensatSet的文件名
        /// </summary>
        public string FullFileName { get; set; } = "";

        /// <summary>
        /// 属性：ErrorCompensatSet起始位置
        /// </summary>
        public float StartPoint { get; set; } = 0;

        /// <summary>
        /// 属性：ErrorCompensatSet测量点数
        /// </summary>
        public int SamplingPoints { get; set; } = 10;

        /// <summary>
        /// 属性：ErrorCompensatSet间隔点
        /// </summary>
        public float Intervals { get; set; } = 5;

        /// <summary>
        /// 属性：ErrorCompensatSet单位
        /// </summary>
        public int UnitIndex { get; set; } = 0;

        /// <summary>
        /// 属性：减速比分子
        /// </summary>
        public int DriveRatioMolecule { get; set; } = 1;

        /// <summary>
        /// 属性：减速比分母
        /// </summary>
        public int DriveRatioDenominator { get; set; } = 1;

        /// <summary>
        /// 属性：文件的校验码
        /// </summary>
        public UInt16 CrcCheck { get; set; } = 0;

        /// <summary>
        /// 属性：是否使用误差补偿曲线：支持的取值
        /// 0：不使用，1：使用
        /// </summary>
        public int ErrorCompensationEnable { get; set; } = 0;

        /// <summary>
        /// 属性：误差补偿曲线
        /// </summary>
        public ObservableCollection<ErrorCompensatValue> ErrorCompensatSet { get; set; } = null;

        /// <summary>
        /// ErrorCompensatSet：生成数据
        /// </summary>
        public void GenerateData()
        {
            // Each call replaces the table with a new collection instead of clearing the old one,
            // so anything still holding the previous instance keeps the old rows. Entry i gets ID
            // i, position i times Intervals and a zero value; with the defaults of 10 points and
            // spacing 5 this gives positions 0, 5, ... 45. A count of zero or below leaves an
            // empty table.
            ErrorCompensatSet = new ObservableCollection<ErrorCompensatValue>();

            for (UInt16 i = 0; i < SamplingPoints; i++)
            {
                ErrorCompensatValue compensatValue = new ErrorCompensatValue()
                {
                    ID = i,
                    Position = i * Intervals,
                    Value = 0,
                };
                ErrorCompensatSet.Add(compensatValue);
            }
        }
    }
}
