/*
 * Defines read-write settings for a display, grouped under border, main, position, button and LED
 * headings: visibilities, texts, colours, fonts, layout fractions and values. No member has
 * behaviour of its own, so drawing, validation and how settings interact are all left to the
 * implementing control. The Category attributes only supply heading strings that a property grid
 * can use for grouping.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
  /// <summary>
  /// Properties of a display for a device under test.
  /// </summary>
  public interface IDutDisplay
  {
    /// <summary>
    /// Category strings are matched exactly. Members declared far apart with the same string, such
    /// as the two Border members here and OuterBorderStyle further down, fall under one heading,
    /// while a misspelt string would open a new group.
    /// </summary>
    [Category("Border")]
    BorderStyle InnerBorderStyle { get; set; }

    [Category("Border")]
    int InnerSpace { get; set; }

    /// <summary>
    /// Attributes on interface members are not inherited by the implementing class's properties. A
    /// property grid reflecting over an implementing control therefore shows these categories only
    /// if the implementer repeats them.
    /// </summary>
    [Category("MainVisibilities")]
    bool MainInfo1Visible { get; set; }

    [Category("MainVisibilities")]
    bool MainInfo2Visible { get; set; }

    [Category("MainVisibilities")]
    bool MainInfo3Visible { get; set; }

    [Category("MainVisibilities")]
    bool MainTextBoxVisible { get; set; }

    [Category("MainVisibilities")]
    bool MainProgressbarBoxVisible { get; set; }

    /// <summary>
    /// The interface bounds neither this height nor MainProgressBarValue. Any range check, such as
    /// rejecting negative numbers, belongs to the implementing class.
    /// </summary>
    [Category("MainLayout")]
    int MainProgressbarBoxMaxHeight { get; set; }

    [Category("MainText")]
    string MainText1 { get; set; }

    [Category("MainText")]
    string MainText2 { get; set; }

    [Category("MainText")]
    string MainText3 { get; set; }

    [Category("MainText")]
    string MainTextBoxText { get; set; }

    /// <summary>
    /// This member is a bool, not text. It sits with the text members only because it shares the
    /// MainText heading string.
    /// </summary>
    [Category("MainText")]
    bool MainTextBoxTextReadOnly { get; set; }

    [Category("MainValues")]
    int MainProgressBarValue { get; set; }

    /// <summary>
    /// Each of the four corner infos has the same set of members: a visibility flag, two Color
    /// members and a text. Code that handles corners should treat all four sets alike.
    /// </summary>
    [Category("PositionVisibilities")]
    bool PositionInfoTopLeftVisible { get; set; }

    [Category("PositionVisibilities")]
    bool PositionInfoTopRightVisible { get; set; }

    [Category("PositionVisibilities")]
    bool PositionInfoBottomLeftVisible { get; set; }

    [Category("PositionVisibilities")]
    bool PositionInfoBottomRightVisible { get; set; }

    [Category("PositionColors")]
    Color PositionTextColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoTopLeftTextColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoTopRightTextColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoBottomLeftTextColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoBottomRightTextColor { get; set; }

    [Category("PositionColors")]
    Color PositionColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoTopLeftColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoTopRightColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoBottomLeftColor { get; set; }

    [Category("PositionColors")]
    Color PositionInfoBottomRightColor { get; set; }

    [Category("PositionText")]
    string PositionText { get; set; }

    [Category("PositionText")]
    string PositionInfoTopLeftText { get; set; }

    [Category("PositionText")]
    string PositionInfoTopRightText { get; set; }

    [Category("PositionText")]
    string PositionInfoBottomLeftText { get; set; }

    [Category("PositionText")]
    string PositionInfoBottomRightText { get; set; }

    /// <summary>
    /// No rule between AutoPositionFont and the two position fonts is stated here, so whether a
    /// true value overrides them is up to the implementer. The same holds for AutoMainFont and
    /// AutoButtonFont.
    /// </summary>
    [Category("PositionFonts")]
    Font PositionInnerFont { get; set; }

    [Category("PositionFonts")]
    Font PositionOuterFont { get; set; }

    [Category("PositionFonts")]
    bool AutoPositionFont { get; set; }

    /// <summary>
    /// These double and int layout members carry no unit or range. Any link between the
    /// PositionOuterPartIsAbsolut flag and the relative or absolute value exists only in
    /// implementing code.
    /// </summary>
    [Category("PositionLayout")]
    double PositionOuterPartRelative { get; set; }

    [Category("PositionLayout")]
    double PositionPartRelative { get; set; }

    [Category("PositionLayout")]
    int PositionOuterPartAbsolute { get; set; }

    [Category("PositionLayout")]
    bool PositionOuterPartIsAbsolut { get; set; }

    [Category("PositionLayout")]
    bool PositionOuterTextCentered { get; set; }

    [Category("MainFonts")]
    Font MainTextFont { get; set; }

    [Category("MainFonts")]
    Font MainTextBoxFont { get; set; }

    [Category("MainFonts")]
    bool AutoMainFont { get; set; }

    [Category("MainColors")]
    Color MainText1Color { get; set; }

    [Category("MainColors")]
    Color MainText2Color { get; set; }

    [Category("MainColors")]
    Color MainText3Color { get; set; }

    [Category("MainColors")]
    Color MainTextBoxColor { get; set; }

    [Category("MainColors")]
    Color MainProgressBarColor { get; set; }

    [Category("MainColors")]
    Color MainText1TextColor { get; set; }

    [Category("MainColors")]
    Color MainText2TextColor { get; set; }

    [Category("MainColors")]
    Color MainText3TextColor { get; set; }

    [Category("MainColors")]
    Color MainTextBoxTextColor { get; set; }

    [Category("MainLayout")]
    bool MainTextCentered { get; set; }

    /// <summary>
    /// Each of the four corner buttons has the same five members: Visible, Text, TextColor, Color
    /// and TextEnabled.
    /// </summary>
    [Category("ButtonsVisibilities")]
    bool ButtonLeftTopVisible { get; set; }

    /// <summary>
    /// Only the left top button has an IsCheckBox member. The other three buttons have no such
    /// switch in this interface.
    /// </summary>
    [Category("ButtonsStyle")]
    bool ButtonLeftTopIsCheckBox { get; set; }

    [Category("ButtonsVisibilities")]
    bool ButtonLeftBottomVisible { get; set; }

    [Category("ButtonsVisibilities")]
    bool ButtonRightTopVisible { get; set; }

    [Category("ButtonsVisibilities")]
    bool ButtonRightBottomVisible { get; set; }

    [Category("ButtonText")]
    string ButtonLeftTopText { get; set; }

    [Category("ButtonText")]
    string ButtonLeftBottomText { get; set; }

    [Category("ButtonText")]
    string ButtonRightTopText { get; set; }

    [Category("ButtonText")]
    string ButtonRightBottomText { get; set; }

    [Category("ButtonFont")]
    bool AutoButtonFont { get; set; }

    [Category("ButtonFont")]
    Font ButtonFont { get; set; }

    [Category("ButtonColor")]
    Color ButtonLeftTopTextColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonLeftBottomTextColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonRightTopTextColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonRightBottomTextColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonLeftTopColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonLeftBottomColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonRightTopColor { get; set; }

    [Category("ButtonColor")]
    Color ButtonRightBottomColor { get; set; }

    /// <summary>
    /// The interface does not tie TextEnabled to the matching Visible member. A button can
    /// therefore be reported visible but not enabled, or the reverse.
    /// </summary>
    [Category("ButtonEnabled")]
    bool ButtonLeftTopTextEnabled { get; set; }

    [Category("ButtonEnabled")]
    bool ButtonLeftBottomTextEnabled { get; set; }

    [Category("ButtonEnabled")]
    bool ButtonRightTopTextEnabled { get; set; }

    [Category("ButtonEnabled")]
    bool ButtonRightBottomTextEnabled { get; set; }

    [Category("ButtonLayout")]
    double ButtonPartRelative { get; set; }

    [Category("Border")]
    BorderStyle OuterBorderStyle { get; set; }

    [Category("LED")]
    bool LedVisible { get; set; }

    /// <summary>
    /// LedPart is a double, like ButtonPartRelative and the position part values, and no range is
    /// stated for any of them.
    /// </summary>
    [Category("LED")]
    double LedPart { get; set; }

    [Category("LED")]
    Color LedColor { get; set; }

    /// <summary>
    /// The type is written with its full namespace because the file has no using directive for it.
    /// </summary>
    [Category("LED")]
    LORREVEX.Framework.Visualization.AutoSizeLedType LedType { get; set; }

    [Category("LED")]
    bool LedStretch { get; set; }
  }
}
