using System;
using System.Collections.Generic;
using System.Threading;
using Connect.Tools.Logging;

namespace Connect.Tools
{
    /// <summary>
    /// A generic class representing a thread safe blocking queue using
    /// an event based implementation to inform waiters on the queue if
    /// an item is available.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericBlockingQueue<T>
    {
        /// <summary>
        /// _queue also serves as the lock object for every shared field.
        /// </summary>
        private Queue<T> _queue = new Queue<T>();
        /// <summary>
        /// An AutoResetEvent releases one waiter for each Set and then resets itself.
        /// </summary>
        private AutoResetEvent _queueEvent = new AutoResetEvent(false);
        private ILog _logger = LogManager.GetLogger(typeof(GenericBlockingQueue<T>));
        /// <summary>
        /// Counts the threads blocked in Dequeue or Peek, so that Enqueue only signals when someone
        /// is waiting.
        /// </summary>
        private int _waitCount;
        private bool _abortFlag;
        private bool _softAbort;
        private string _name;

        public GenericBlockingQueue() : this("unknown")
        {
        }

        public GenericBlockingQueue(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Enqueue an item of specified type.
        /// </summary>
        /// <param name="obj"></param>
        public void Enqueue(T obj)
        {
            lock (_queue)
            {
                _queue.Enqueue(obj);
                // signal the event for an item being available.
                if (_waitCount > 0)
                {
                    // One Set wakes at most one waiter, so each enqueue releases one consumer.
                    _queueEvent.Set();
                }
            }
        }

        /// <summary>
        /// Dequeue an item of certain type with a specified timeout.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public T Dequeue(int timeout)
        {
            T ret = default(T);
            // After Dispose, a call returns the default value at once without touching the queue.
            if (_abortFlag)
            {
                return default(T);
            }

            // try to access queue without waiting on an event
            lock (_queue)
            {
                if (_queue.Count > 0)
                {
                    // The fast path does not register as a waiter.
                    return _queue.Dequeue();
                }
                else
                {
                    // The waiter is registered inside the lock, so an Enqueue after this point
                    // sees it and signals.
                    _waitCount++;
                }
            }

            // no return value available, so lets wait
            while (_queueEvent.WaitOne(timeout))
            {
                // The state is re-checked under the lock after every wakeup, because another
                // consumer may already have taken the item.
                lock (_queue)
                {
                    // may be more than one listener got the event so double check; a soft abort
                    // leaves the item in the queue.
                    var taken = _queue.Count > 0 && !_softAbort;
                    if (taken)
                    {
                        ret = _queue.Dequeue();
                    }

                    // never wait after an abort flag is set
                    if (_abortFlag)
                    {
                        // The abort check comes after the dequeue, so an item taken in this pass
                        // is dropped when aborting.
                        _waitCount--;
                        PassSignalOn();
                        return default(T);
                    }

                    // just release one waiter
                    if (_softAbort)
                    {
                        _waitCount--;
                        // The soft abort is used once and then cleared, so exactly one waiter
                        // returns the default value.
                        _softAbort = false;
                        PassSignalOn();
                        return default(T);
                    }

                    // check for data
                    if (taken)
                    {
                        // The waiter is deregistered only when returning an item.
                        _waitCount--;
                        PassSignalOn();
                        return ret;
                    }
                }
            }

            // the loop exits on timeout
            lock (_queue)
            {
                if (_waitCount > 0)
                {
                    _waitCount--;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Peek an item of certain type with a specified timeout.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public T Peek(int timeout)
        {
            T ret = default(T);
            if (_abortFlag)
            {
                return default(T);
            }

            // try to access queue without waiting on an event
            lock (_queue)
            {
                if (_queue.Count > 0)
                {
                    // Peek leaves the item in the queue, so several callers can see the same item.
                    return _queue.Peek();
                }
                else
                {
                    _waitCount++;
                }
            }

            // no return value available, so lets wait
            while (_queueEvent.WaitOne(timeout))
            {
                lock (_queue)
                {
                    // may be more than one listener got the event so double check
                    var taken = _queue.Count > 0;
                    if (taken)
                    {
                        // Peek does not handle the soft abort, so SignalAndAbortWaiters wakes a
                        // Peek waiter without ending its wait.
                        ret = _queue.Peek();
                    }

                    // never wait after an abort flag is set
                    if (_abortFlag)
                    {
                        _waitCount--;
                        PassSignalOn();
                        return default(T);
                    }

                    // check for data
                    if (taken)
                    {
                        _waitCount--;
                        PassSignalOn();
                        return ret;
                    }
                }
            }

            // the loop exits on timeout
            lock (_queue)
            {
                _waitCount--;
            }
            // Timeout of -1 waits without limit.
            return default(T);
        }

        /// <summary>
        /// Blocking Peek without timeout
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            return Peek(-1);
        }

        /// <summary>
        /// Blocking Dequeue without timeout
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            // Blocks until an item arrives, Dispose is called, or SignalAndAbortWaiters releases
            // this waiter.
            return Dequeue(-1);
        }

        /// <summary>
        /// Check if a certain item of type is queued in the blocking queue.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Contains(T obj)
        {
            bool result;
            lock (_queue)
            {
                // The whole check happens under the lock, so the result is consistent at that
                // moment but may change right after.
                result = _queue.Contains(obj);
            }
            return result;
        }

        /// <summary>
        /// Clear the queue.
        /// </summary>
        public void Clear()
        {
            lock (_queue)
            {
                // Queued items are discarded and the soft abort is reset; waiters keep waiting.
                _queue.Clear();
                _softAbort = false;
            }
        }

        /// <summary>
        /// Signals one waiting thread to wake up and release the waiter.
        /// </summary>
        public void SignalAndAbortWaiters()
        {
            int killcount;

            lock (_queue)
            {
                _softAbort = true;
                // The flag and the first signal are set together under the lock, so the woken
                // thread sees _softAbort.
                _queueEvent.Set();
            }

            // safeguard so that client does not enter infinite loop
            killcount = 100;
            // At most 100 extra signals, and _waitCount is read without the lock. The waiters
            // that are not released wait on for the next item.
            while (_waitCount > 0 && killcount-- > 0)
            {
                _queueEvent.Set();
            }
        }

        /// <summary>
        /// For the case shut down we release all waiters.
        /// </summary>
        public void Dispose()
        {
            // Items stay in the queue, and later Dequeue and Peek calls return the default value.
            _abortFlag = true;

            // safeguard so that client does not enter infinite loop
            var killcount = 100;
            // Sets that come before a waiter wakes collapse into one; each waiter that sees the
            // abort flag passes the signal on to the next.
            while (_waitCount > 0 && killcount-- > 0)
            {
                _queueEvent.Set();
            }
        }

        /// <summary>
        /// The event wakes one waiter per Set and keeps only one Set that no waiter has taken yet,
        /// so a waiter that leaves wakes the next while items or the abort remain for it. Callers
        /// hold the lock.
        /// </summary>
        private void PassSignalOn()
        {
            if (_waitCount > 0 && (_queue.Count > 0 || _abortFlag))
            {
                _queueEvent.Set();
            }
        }

        /// <summary>
        /// ItemCount of this Queue.
        /// </summary>
        public int Count
        {
            get
            {
                int i;
                // Reads the count under the lock for a consistent snapshot.
                lock (_queue)
                {
                    i = _queue.Count;
                }

                return i;
            }
        }

        public string Name
        {
            get
            {
                // The name is only stored here. The default constructor sets it to "unknown".
                return _name;
            }
            set
            {
                _name = value;
            }
        }
    }
}
