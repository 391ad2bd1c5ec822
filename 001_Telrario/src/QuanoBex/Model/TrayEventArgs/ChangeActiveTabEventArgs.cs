/*
 * Carries the index of the tab to activate; the index is read-only after construction.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class ChangeActiveTabEventArgs : EventArgs
    {
        public int NewActiveTab { get; private set; }

        public ChangeActiveTabEventArgs(int tabIndex)
        {
            NewActiveTab = tabIndex;
        }
    }
}
