/*
 * Exercises three data types: an area check on six-axis robot positions, a named position that
 * carries a seventh figure value, and colour and font wrappers that must survive XmlSerializer.
 * Each test builds its values directly and compares results, with no state shared between tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using LORREVEX.Framework.Visualization;
using LORREVEX.RoboticTransformations.DataTypes;
using Xunit;

namespace Lin.Tests
{
    public class DataTypesTests
    {
        [Fact]
        public void AllowedArea_ChecksOnlyAxesWithRanges()
        {
            // Null is passed for the third, fifth and sixth axes, so their values pass unchecked
            // even at 1000 and -1000; the bounds 10 and -5 passing shows the ranges are inclusive.
            var area = new AllowedArea(new MinMaxRange(0, 10), new MinMaxRange(-5, 5), null, new MinMaxRange(0, 90), null, null);

            Assert.True(area.IsRobotPositionInRange(new double[] {10, -5, 1000, 45, -1000, 0}));
            Assert.False(area.IsRobotPositionInRange(new double[] {10.1, 0, 0, 45, 0, 0}));
            Assert.False(area.IsRobotPositionInRange(new double[] {5, 0, 0, 91, 0, 0}));
            // Five values instead of six throw a plain Exception; Assert.Throws matches that exact
            // type, not a subclass.
            Assert.Throws<Exception>(() => area.IsRobotPositionInRange(new double[5]));
        }

        [Fact]
        public void NamedPosition_PadsSixValuesWithFigureZeroAndRejectsOtherCounts()
        {
            var position = new NamedPosition("P1", new double[] {1, 2, 3, 4, 5, 6});

            // Six inputs get a seventh value of 0 appended as the figure, while RZ reads the sixth
            // value, so RZ is 6 here.
            Assert.Equal(new double[] {1, 2, 3, 4, 5, 6, 0}, position.Values);
            Assert.Equal(6, position.RZ);
            Assert.Equal(3, new NamedPosition("P2", new double[] {1, 2, 3, 4, 5, 6, 3}).Figure);
            Assert.Throws<ArgumentException>(() => new NamedPosition("P3", new double[5]));
        }

        public class Style
        {
            public SerializableColor Named;
            public SerializableColor Argb;
            public SerializableFont Font;
        }

        [Fact]
        public void SerializableColorAndFont_SurviveXmlRoundTrip()
        {
            var style = new Style {Named = Color.Red, Argb = Color.FromArgb(128, 10, 20, 30), Font = new Font("Arial", 9.75f, FontStyle.Bold)};
            var serializer = new XmlSerializer(typeof(Style));
            var writer = new StringWriter();
            serializer.Serialize(writer, style);

            // Deserializing from the written XML text checks that a named colour, an ARGB colour
            // with alpha 128, and a bold font's name and size all come back equal.
            var back = (Style) serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(Color.Red, back.Named.ColorValue);
            Assert.Equal(Color.FromArgb(128, 10, 20, 30), back.Argb.ColorValue);
            Assert.Equal(style.Font.FontValue.Name, back.Font.FontValue.Name);
            Assert.Equal(9.75f, back.Font.FontValue.Size);
            Assert.Equal(FontStyle.Bold, back.Font.FontValue.Style);
        }
    }
}
