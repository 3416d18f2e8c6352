/*
 * Turns the agent's start-then-end operation pattern into blocking calls. The Start call yields an
 * operation ID, the completion check is polled once a second, and the matching End call collects
 * the result.
 */
using System;
using System.Threading;

namespace Zenbevel.Sharepoint.Client {
    internal static class AsyncOperationUtility {
         public delegate bool IsOperationComplete( Guid asyncOperationID );

            /// <summary>
            /// The timeout is in milliseconds, and the default 60 * 60 * 1000 is 3,600,000, one
            /// hour. Completion is checked before the elapsed time, so a timeout of 0 gives exactly
            /// one check and returns false if that check fails.
            /// </summary>
            public static bool WaitForOperationComplete( IsOperationComplete isOperationComplete, Guid operationID, double timeout = 60 * 60 * 1000 ) {
                DateTime beginFrom = DateTime.Now;
                while ( !isOperationComplete( operationID ) ) {
                    if ( TimeExpired( beginFrom, timeout ) ) {
                        return false;
                    }
                    Thread.Sleep( 1000 );
                }
                return true;
            }

            /// <summary>
            /// Waits for a started operation, then collects it with the matching End call.
            /// </summary>
            public static T Complete<T>( IsOperationComplete isOperationComplete, Guid operationID, Func<Guid, T> end ) {
                WaitForOperationComplete( isOperationComplete, operationID );
                return end( operationID );
            }

            public static void Complete( IsOperationComplete isOperationComplete, Guid operationID, Action<Guid> end ) {
                WaitForOperationComplete( isOperationComplete, operationID );
                end( operationID );
            }

            static bool TimeExpired( DateTime beginFrom, double timeout ) {
                if ( (DateTime.Now - beginFrom).TotalMilliseconds >= timeout ) {
                    return true;
                }
                return false;
            }
    }
}
