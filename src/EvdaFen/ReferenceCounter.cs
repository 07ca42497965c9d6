using System;

namespace EvdaFen
{
    public class ReferenceCounter
    {
        private int _Count;

        public int Count
        {
            get { return _Count; }
        }

        public string Identifier { get; private set; }

        public ReferenceCounter(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// Registers the reference request.
        /// i.e. add count by one 
        /// </summary>
        public void Retain()
        {
            _Count++;
        }

        /// <summary>
        /// i.e. release a request by reduce the count by one
        /// 
        /// </summary>
        public void Release()
        {
            // Release below zero only warns; the count never goes negative.
            if (_Count > 0)
            {
                _Count--;
                // The event fires once each time the count reaches zero, so a retain after it
                // re-arms it.
                if (_Count == 0)
                {
                    var ah = OnAllReleased;
                    if (ah != null)
                        ah(this);
                }
            }
            else
            {
                EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, "{0} Release called without Retain", Identifier);
            }
        }

        public void ReleaseAll()
        {
            if (_Count > 0)
            {
                // Clears any number of retains at once and fires the event once.
                _Count = 0;
                var ah = OnAllReleased;
                if (ah != null)
                    ah(this);
            }
            else
            {
                EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, "{0} Release all called without Retain", Identifier);
            }
        }

        /// <summary>
        /// When run out the reference count, this event is raised
        /// </summary>
        public event Action<ReferenceCounter> OnAllReleased;
    }
}
