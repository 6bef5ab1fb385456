/*
 * A cancellation flag that reports cancelled when either its own Do_Cancel was called or the
 * wrapped CancellationToken was cancelled. Do_Cancel leaves the wrapped token unchanged.
 */
using System.Threading;
using UnityEngine;

namespace MiriNor
{
    public class AwaitableCancelToken
    {
        private CancellationToken cancellationToken;
        private bool isCancelled;
        
        public AwaitableCancelToken()
        {
            // A default CancellationToken never becomes cancelled, so only Do_Cancel can cancel
            // this instance.
            this.cancellationToken = new CancellationToken();
        }
        
        public AwaitableCancelToken(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public bool Get_IsCancelled()
        {
            var isOldRequested = cancellationToken.IsCancellationRequested;

            if (isOldRequested)
                return true;

            return isCancelled;
        }

        public void Do_Cancel()
        {
            isCancelled = true;
        }
    }
}
