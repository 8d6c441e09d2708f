/*
 * Holds the settings of one logic designer and the list of node configurations it saves, with
 * defaults set in the constructor. Name and AutoStart keep their type defaults, null and false.
 */
using System.Collections.Generic;
using System.Drawing;

namespace LORREVEX.Framework.LogicDesigner
{
    public class LogicDesignerConfig : Options.OptionsBase
    {
        public LogicDesignerConfig()
        {
            this.GridSize = 20;
            this.DrawGrid = true;
            this.SnapToGrid = true;
            this.LayoutSize = new Size(0, 0);
            this.Interval = 1000;
            this.ShowStatus = false;
            this.ShowProcessingIndex = false;
            this.ShowComments = true;
            this.CommentsWidth = 100;
            // Stores DimGray as separate R, G and B components in a ColorHelper.
            this.CommentsForeColorHelper = new ColorHelper { R = Color.DimGray.R, B = Color.DimGray.B, G = Color.DimGray.G };
            // Starts empty rather than null, so node configurations can be added without a null
            // check.
            this.LogicNodeConfigs = new List<LogicNodeConfig>();
            this.FontSize = 8.0f;
            this.HaltOnError = true;
            this.ShowInternalStatus = true;
        }

        public int GridSize { get; set; }
        public bool DrawGrid { get; set; }
        public List<LogicNodeConfig> LogicNodeConfigs { get; set; }
        public bool SnapToGrid { get; set; }
        public Size LayoutSize { get; set; }
        public string Name { get; set; }
        public bool AutoStart { get; set; }
        public bool HaltOnError { get; set; }
        public int Interval { get; set; }
        public bool ShowStatus { get; set; }
        public bool ShowProcessingIndex { get; set; }
        public float FontSize { get; set; }
        public bool ShowInternalStatus { get; set; }
        public bool ShowComments { get; set; }
        public int CommentsWidth { get; set; }
        public ColorHelper CommentsForeColorHelper { get; set; }

    }
}
