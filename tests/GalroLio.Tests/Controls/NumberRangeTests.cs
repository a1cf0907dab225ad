/*
 * Checks NumberRange interval syntax: a square bracket includes its end, a parenthesis excludes
 * it, and an empty bound leaves that side open. Blank text gives null, and malformed text throws
 * FormatException.
 */
using GalroLio.Controls.Models;
using System;
using Xunit;

namespace GalroLio.Tests.Controls
{
    public class NumberRangeTests
    {
        [Theory]
        [InlineData("[400,1200]", 400, true)]
        [InlineData("[400,1200]", 1200.5, false)]
        [InlineData("(0,10)", 0, false)]
        [InlineData("(0,10)", 10, false)]
        [InlineData("(0,10]", 10, true)]
        [InlineData("[5,]", 1e9, true)]
        [InlineData("(,0)", -1e9, true)]
        public void InRange_HonoursOpenAndClosedEnds(string range, double value, bool expected)
        {
            // Parse may return null, hence the null-forgiving operator.
            Assert.Equal(expected, NumberRange.Parse(range)!.InRange(value));
        }

        [Fact]
        public void ToString_WritesTheRangeBack()
        {
            // ToString puts a space after the comma, even before an empty bound.
            Assert.Equal("(0, 10]", NumberRange.Parse("(0,10]")!.ToString());
            Assert.Equal("[5, ]", NumberRange.Parse("[5,]")!.ToString());
        }

        [Theory]
        [InlineData("0,10")]
        [InlineData("[0;10]")]
        [InlineData("[0,10,20]")]
        public void Parse_RejectsMalformedRange(string range)
        {
            Assert.Throws<FormatException>(() => NumberRange.Parse(range));
        }

        [Fact]
        public void Parse_EmptyMeansNoRange()
        {
            Assert.Null(NumberRange.Parse(" "));
        }
    }
}
