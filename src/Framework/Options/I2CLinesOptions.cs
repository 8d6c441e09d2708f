/*
 * Holds a fixed set of thirty I2C line settings plus a title, an enabled flag and a count. The
 * constructor fills every array slot with a fresh I2CLineOptions, so all thirty entries exist from
 * the start whatever Count says. The array itself is what XmlSerializer writes; the LineOptions0
 * to LineOptions29 properties are XmlIgnore aliases that read and write single slots by fixed
 * index.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Options
{
    public class I2CLinesOptions
    {
        /// <summary>
        /// Indexed 0 to MaxCount - 1; if it is replaced by a shorter array, any alias whose index
        /// lies past the end throws IndexOutOfRangeException, and a null array makes every alias
        /// throw NullReferenceException.
        /// </summary>
        public I2CLineOptions[] LineOptions { get; set; }
        /// <summary>
        /// Sets the array length and matches the thirty hard-coded aliases below; raising it adds
        /// slots that no alias reaches, and lowering it makes the top aliases throw.
        /// </summary>
        public const int MaxCount = 30;

        /// <summary>
        /// Defaults to 1 and stands apart from the array: nothing in this class limits it to
        /// MaxCount or uses it to size LineOptions.
        /// </summary>
        [DefaultValueAttribute(1)]
        public Int32 Count { get; set; }

        [DefaultValueAttribute("")]
        public String Title { get; set; }

        [DefaultValueAttribute(false)]
        public Boolean Enabled { get; set; }

        /// <summary>
        /// Each alias reads and writes the shared array, so setting LineOptions0 replaces element 0
        /// and is seen through LineOptions too; XmlIgnore keeps the slot from being written twice.
        /// </summary>
        [XmlIgnore]
        public I2CLineOptions LineOptions0 { get { return LineOptions[0]; } set { LineOptions[0] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions1 { get { return LineOptions[1]; } set { LineOptions[1] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions2 { get { return LineOptions[2]; } set { LineOptions[2] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions3 { get { return LineOptions[3]; } set { LineOptions[3] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions4 { get { return LineOptions[4]; } set { LineOptions[4] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions5 { get { return LineOptions[5]; } set { LineOptions[5] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions6 { get { return LineOptions[6]; } set { LineOptions[6] = value; } }
        [XmlIgnore] 
        public I2CLineOptions LineOptions7 { get { return LineOptions[7]; } set { LineOptions[7] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions8 { get { return LineOptions[8]; } set { LineOptions[8] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions9 { get { return LineOptions[9]; } set { LineOptions[9] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions10 { get { return LineOptions[10]; } set { LineOptions[10] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions11 { get { return LineOptions[11]; } set { LineOptions[11] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions12 { get { return LineOptions[12]; } set { LineOptions[12] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions13 { get { return LineOptions[13]; } set { LineOptions[13] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions14 { get { return LineOptions[14]; } set { LineOptions[14] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions15 { get { return LineOptions[15]; } set { LineOptions[15] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions16 { get { return LineOptions[16]; } set { LineOptions[16] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions17 { get { return LineOptions[17]; } set { LineOptions[17] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions18 { get { return LineOptions[18]; } set { LineOptions[18] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions19 { get { return LineOptions[19]; } set { LineOptions[19] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions20 { get { return LineOptions[20]; } set { LineOptions[20] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions21 { get { return LineOptions[21]; } set { LineOptions[21] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions22 { get { return LineOptions[22]; } set { LineOptions[22] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions23 { get { return LineOptions[23]; } set { LineOptions[23] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions24 { get { return LineOptions[24]; } set { LineOptions[24] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions25 { get { return LineOptions[25]; } set { LineOptions[25] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions26 { get { return LineOptions[26]; } set { LineOptions[26] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions27 { get { return LineOptions[27]; } set { LineOptions[27] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions28 { get { return LineOptions[28]; } set { LineOptions[28] = value; } }
        [XmlIgnore]
        public I2CLineOptions LineOptions29 { get { return LineOptions[29]; } set { LineOptions[29] = value; } }

        public I2CLinesOptions()
        {
            Enabled = false;
            Title = string.Empty;
            Count = 1;
            // The loop fills indices 0 to 29, so no slot is null after construction; a slot
            // becomes null only if null is later assigned to it.
            LineOptions = new I2CLineOptions[MaxCount];
            for (int id = 0; id < MaxCount; id++)
            {
                LineOptions[id] = new I2CLineOptions();
            }
        }
    }
}
