// Stands in for Xarial xCAD: the task pane hosting a WPF or WinForms control (Xarial.XCad.SolidWorks.UI).
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Xarial.XCad.SolidWorks.UI
{
    public interface ISwTaskPane<TControl> : IDisposable
    {
        TControl Control { get; }
        void Close();
    }

    internal sealed class SwTaskPane<TControl> : ISwTaskPane<TControl>
    {
        private readonly Control m_WinCtrl;

        internal SwTaskPane()
        {
            // This stub only creates the control, without a SOLIDWORKS task pane view.
            Control = Activator.CreateInstance<TControl>();
            m_WinCtrl = Control as Control ?? new ElementHost { Child = (UIElement)(object)Control, Dock = DockStyle.Fill };
        }

        public TControl Control { get; }

        public void Close() => m_WinCtrl.Hide();

        public void Dispose() => m_WinCtrl.Dispose();
    }
}
