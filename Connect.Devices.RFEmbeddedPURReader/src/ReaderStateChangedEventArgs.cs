/*
 * Carries the reader state taken from a state-changed notification to ReaderStateChanged
 * subscribers.
 */
using System;


namespace Connect.Devices.RFEmbeddedPURReader
{
    public class ReaderStateChangedEventArgs : EventArgs
    {
        public EReaderState ReaderState { get; private set; }

        public ReaderStateChangedEventArgs( EReaderState state )
        {
            this.ReaderState = state;
        }
    }
}
