using System;

namespace EvroFen.Helpers
{
    public class CustomEventArgs : EventArgs
    {
        public string Message { get; set; }
        public bool IsOpened { get; set; }
    }
}
