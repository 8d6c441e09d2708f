using System;
using System.Drawing;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Settings every card window saves: its names and, once shown modally, its bounds.
    /// </summary>
    [Serializable]
    public class CardParameter : ICardParameter
    {
        public CardParameter()
        {
            CardName = string.Empty;
            DefaultName = string.Empty;
        }

        /// <summary>
        /// Uses name for both the card name and the default name.
        /// </summary>
        public CardParameter(string name)
        {
            CardName = name;
            DefaultName = name;
        }

        public string CardName { get; set; }

        public string DefaultName { get; set; }

        /// <summary>
        /// Null until the card was shown as a modal window (see MainForm).
        /// </summary>
        public CardLayout CardLayout { get; set; }
    }

    /// <summary>
    /// Saved bounds of a card window.
    /// </summary>
    [Serializable]
    public class CardLayout
    {
        public Point Location { get; set; }
        public Size Size { get; set; }
    }
}
