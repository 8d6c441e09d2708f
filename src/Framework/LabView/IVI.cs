/*
 * Describes an instrument panel that can be run and aborted and whose named controls are read and
 * written as objects. Its front panel can be shown, hidden or closed, and flags report the run
 * state, the panel state and the window chrome.
 */
using System;
using System.Windows;

namespace LORREVEX.Framework.LabView
{
    public interface IVI
    {
        bool ShowMenuBar { get; set; }
        bool TitleBarVisible { get; set; }
        bool Resizeable { get; set; }
        bool TestButtonsVisible { get; set; }
        bool IsIdle { get; }
        bool IsRunning { get; }
        bool ShowScrollBars { get; set; }
        bool IsFrontPanelClosed { get; }
        bool IsFrontPanelHidden { get; }
        bool IsFrontPanelVisible { get; }
        IntPtr Handle { get; }
        bool IsFrontPanelInvalid { get; }
        void Run();
        void CloseFrontPanel();
        /// <summary>
        /// Values pass as object, so callers cast the result of GetControlValue to the control's
        /// real type.
        /// </summary>
        void SetControlValue(string name, object value);
        void Abort();
        object GetControlValue(string name);
        void HideFrontPanel();
        void ShowFrontPanel();
        bool IsLabViewDevelopment { get; }
    }

}
