using System;
using System.Reflection;
using Connect.Tools.Logging;
using System.Threading.Tasks;

namespace Connect.Tools
{
    /// <summary>
    /// Raises each subscriber of an event separately so one failing handler does not stop the rest.
    /// </summary>
    public class EventsHelper
    {
        private static ILog _logger = LogManager.GetLogger(typeof(EventsHelper));
        /// <summary>
        ///     Fires event asynchronously and catches any subscriber's exceptions
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="target">Delegate object to fire. It is cast in function to MulticastDelegate</param>
        /// <param name="args">Arguments</param>
        public static void AsyncEvent(object sender, MulticastDelegate target, EventArgs args)
        {
            //make sure the are subscribers there is nothing to raise if there are no subscribers
            if (target == null)
                return;

            //Get the list of subscribers
            Delegate[] delgs = target.GetInvocationList();

            //Raise the events
            foreach (Delegate delg in delgs)
            {
                // sender and args must be non-null here, because their runtime types are used to
                // find the Invoke method.
                var m = delg.GetType().GetRuntimeMethod("Invoke", new[] { sender.GetType(), args.GetType() });
                Task<object> t = null;
                if (m != null)
                {
                    // Each subscriber runs on its own task, so call order is not kept and handlers
                    // may run in parallel.
                    t = Task.Factory.StartNew(() => m.Invoke(delg, new[] { sender, args }));
                    // The continuation only logs; exceptions never reach the caller of AsyncEvent.
                    t.ContinueWith(p =>
                        {
                            if (p.Exception != null)
                            {
                                _logger.Warn(string.Format("Method: {0} throws exception!", m.Name), p.Exception);
                            }
                        });
                }
                else
                {
                    _logger.Warn("AsyncEvent called with unknown delegate type: " + target.GetType());
                }
            }
        }

        /// <summary>
        ///     Fires event synchronously and catches any subscriber's exceptions
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="target">Delegate object to fire. It is cast in function to MulticastDelegate</param>
        /// <param name="args">Arguments</param>
        public static void SyncEvent(object sender, MulticastDelegate target, EventArgs args)
        {
            //make sure the are subscribers there is nothing to raise if there are no subscribers
            if (target == null)
                return;

            //Get the list of subscribers
            Delegate[] delgs = target.GetInvocationList();

            //Raise the events
            foreach (Delegate delg in delgs)
            {
                MethodInfo m = null;
                // A null args looks for a one-parameter Invoke, which a standard two-parameter
                // event handler does not have, so it ends in the warning branch.
                if (args != null)
                    m = delg.GetType().GetRuntimeMethod("Invoke", new[] {sender.GetType(), args.GetType()});
                else
                    m = delg.GetType().GetRuntimeMethod("Invoke", new Type[] { sender.GetType() });

                if (m != null)
                {
                    try
                    {
                        // Reflection wraps handler failures in TargetInvocationException, which
                        // this catch logs along with its inner exception.
                        m.Invoke(delg, new[] { sender, args });
                    }
                    catch (Exception ex)
                    {
                        // The name comes from target, the whole multicast delegate, not from the
                        // subscriber that failed.
                        string fullMethodName = target.GetMethodInfo().Name;
                        //log here
                        _logger.Warn("Event '" + target.GetType().Name + "' delegate from sender '" + sender + "' invocation " +
                                     "failed for '" + fullMethodName + "'.", ex);
                    }
                }
                else
                {
                    _logger.Warn("SyncEvent called with unknown delegate type: " + target.GetType());
                }
            }
        }
    }
}
