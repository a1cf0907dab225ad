/*
 * Numeric interval with inclusive or exclusive ends, parsed from text such as [0, 100), where an
 * empty side means no limit and is stored as an infinity.
 */
using System;
using System.Globalization;

namespace GalroLio.Controls.Models
{
    /// <summary>
    /// 数值范围，如 [0, 100)，空的一端不设限
    /// </summary>
    public sealed class NumberRange
    {
        public NumberRange(double min, double max, bool containsMin, bool containsMax)
        {
            Min = min;
            Max = max;
            ContainsMin = containsMin;
            ContainsMax = containsMax;
        }

        public double Min { get; }
        public double Max { get; }
        public bool ContainsMin { get; }
        public bool ContainsMax { get; }

        public bool InRange(double value)
        {
            // Example: for [0, 100), 0 is in range and 100 is not; an infinite end excludes no
            // finite value.
            return (ContainsMin ? value >= Min : value > Min) && (ContainsMax ? value <= Max : value < Max);
        }

        public override string ToString()
        {
            // Infinite ends print as empty, so a parsed (,5] prints as (, 5].
            return $"{(ContainsMin ? '[' : '(')}{(double.IsNegativeInfinity(Min) ? "" : Min.ToString())}, {(double.IsPositiveInfinity(Max) ? "" : Max.ToString())}{(ContainsMax ? ']' : ')')}";
        }

        public static NumberRange? Parse(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            text = text!.Trim();
            // Drops the first and last characters and splits the rest on commas; text shorter than
            // two characters, without exactly one comma, or without bracket ends throws
            // FormatException.
            var arr = text.Length < 2 ? Array.Empty<string>() : text.Substring(1, text.Length - 2).Split(',');
            if (arr.Length != 2 || (text[0] != '[' && text[0] != '(') || (text[text.Length - 1] != ']' && text[text.Length - 1] != ')'))
            {
                throw new FormatException("范围值错误：" + text);
            }

            // Parsed with the invariant culture, so the decimal separator is a point; surrounding
            // spaces are accepted, and a bad number throws FormatException from double.Parse.
            var min = string.IsNullOrWhiteSpace(arr[0]) ? double.NegativeInfinity : double.Parse(arr[0], CultureInfo.InvariantCulture);
            var max = string.IsNullOrWhiteSpace(arr[1]) ? double.PositiveInfinity : double.Parse(arr[1], CultureInfo.InvariantCulture);
            return new NumberRange(min, max, text[0] == '[', text[text.Length - 1] == ']');
        }
    }
}
