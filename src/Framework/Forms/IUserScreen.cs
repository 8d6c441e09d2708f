using System;

namespace LORREVEX.Framework.Forms
{
  /// <summary>
  /// UserDefined screen form.
  /// </summary>
  public interface IUserScreen
  {
    /// <summary>
    /// return default new content for an UserScreen.
    /// </summary>
    string GetDefaultNewContent();

    /// <summary>
    /// return content of the screen.
    /// </summary>
    string GetContent();

    /// <summary>
    /// return the val from parameter ShowModalFromToolsMenu.
    /// </summary>
    bool GetShowModalFromToolsMenu();

    /// <summary>
    /// set content of the screen.
    /// </summary>
    void SetContent(String value);

    /// <summary>
    /// refresh content of the screen.
    /// </summary>
    void RefreshContent();

    /// <summary>
    /// checks if this form machtes to Program.MainForm.
    /// </summary>
    bool IsMainForm();
  }
}
