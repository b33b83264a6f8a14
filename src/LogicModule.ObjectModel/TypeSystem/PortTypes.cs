/*
 * Holds string constants that name port types. The value of each constant is its own identifier in
 * capitals, for example Int64 = "INT64" and DataPoint = "DATAPOINT".
 */
namespace LogicModule.ObjectModel.TypeSystem
{
    public static class PortTypes
    {
        /// <summary>
        /// These are const fields, so their values are compiled into callers, and any caller must
        /// be rebuilt after a change. Inside this class, the names TimeSpan, DateTime and String
        /// refer to these constants and not to the System types.
        /// </summary>
        public const string Any = "ANY";
        public const string Binary = "BINARY";
        public const string Bool = "BOOL";
        public const string Switch = "SWITCH";
        public const string UpDown = "UPDOWN";
        public const string Number = "NUMBER";
        public const string Float = "FLOAT";
        public const string Temperature = "TEMPERATURE";
        public const string Percent = "PERCENT";
        public const string Degree = "DEGREE";
        public const string Integer = "INTEGER";
        public const string Byte = "BYTE";
        public const string Word = "WORD";
        public const string DWord = "DWORD";
        public const string Int64 = "INT64";
        public const string QWord = "QWORD";
        public const string TimeSpan = "TIMESPAN";
        public const string Time = "TIME";
        public const string Date = "DATE";
        public const string DateTime = "DATETIME";
        public const string String = "STRING";
        public const string DataPoint = "DATAPOINT";
    }
}
