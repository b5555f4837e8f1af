using System;
using System.Windows.Input;

namespace CS.UILayer
{
    /// <summary>
    /// Shows the wait cursor until disposed, then the cursor that was there before.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }
}
