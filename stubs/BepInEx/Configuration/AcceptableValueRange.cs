// Replacement for BepInEx's AcceptableValueBase and AcceptableValueRange: limits that clamp a setting's value.
using System;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// BepInEx throws an ArgumentException unless minValue is below maxValue; this stub accepts
        /// any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {TomlTypeConverter.ConvertToString(MinValue)} to {TomlTypeConverter.ConvertToString(MaxValue)}";
    }
}
