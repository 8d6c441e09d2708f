// Plain stand-in for the outside docking library's DockAreasEditor (the property grid editor of
// DockAreas: a drop-down list of check boxes) and its NativeMethods.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
    internal class DockAreasEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (service == null || !(value is DockAreas))
            {
                return value;
            }
            var list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None };
            foreach (DockAreas area in Enum.GetValues(typeof(DockAreas)))
            {
                if (area != DockAreas.NotSet)
                {
                    list.Items.Add(area, ((DockAreas)value & area) != 0);
                }
            }
            service.DropDownControl(list);
            DockAreas result = DockAreas.NotSet;
            foreach (DockAreas area in list.CheckedItems)
            {
                result |= area;
            }
            return result;
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// The handle of the innermost visible control of this process under a screen point, or
        /// IntPtr.Zero; looked up through the open forms, newest first.
        /// </summary>
        public static IntPtr WindowFromPoint(Point point)
        {
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                Control control = Application.OpenForms[i];
                if (!Application.OpenForms[i].TopLevel || !control.Visible || !control.Bounds.Contains(point))
                {
                    continue;
                }
                Control child;
                while ((child = control.GetChildAtPoint(control.PointToClient(point), GetChildAtPointSkip.Invisible)) != null)
                {
                    control = child;
                }
                return control.Handle;
            }
            return IntPtr.Zero;
        }
    }
}
