/*
 * Receives in-app purchase transaction updates and reports each outcome to ShopHandler. Purchased
 * and Restored count as success and are logged; Deferred and Failed count as failure and are
 * finished here at once, while other states are ignored.
 */
using UnityEngine;
using SA.CrossPlatform.InApp;
using SA.Foundation.Templates;

namespace AlvoRo
{
    public class DSTransactionObserver : UM_iTransactionObserver
    {
        /// <summary>
        /// Only logs the restore outcome; the restored items themselves reach OnTransactionUpdated
        /// through the Restored case.
        /// </summary>
        public void OnRestoreTransactionsComplete(SA_Result result)
        {
            Debug.Log("OnRestoreTransactionsComplete " + result.IsSucceeded);
        }

        public void OnTransactionUpdated(UM_iTransaction transaction)
        {
            Debug.Log("OnTransactionUpdated [" + transaction.ProductId + "] " + transaction.State);
            switch (transaction.State) 
            {
                case UM_TransactionState.Purchased:
                case UM_TransactionState.Restored: {
                        // This success branch does not call FinishTransaction, so finishing a
                        // successful transaction rests with whatever ShopHandler does.
                        ShopHandler.OnProductPurchaseResult(transaction, true);
                        PrintTransactionInfo(transaction);                        
                        break;
                    }
                case UM_TransactionState.Deferred:
                case UM_TransactionState.Failed: {
                        ShopHandler.OnProductPurchaseResult(transaction, false);
                        // Failed and deferred transactions are finished immediately after
                        // ShopHandler has been told of the failure.
                        UM_InAppService.Client.FinishTransaction(transaction);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes the transaction's id, state, product and timestamp to the log for successful
        /// transactions.
        /// </summary>
        private void PrintTransactionInfo(UM_iTransaction transaction)
        {

            Debug.Log("transaction.Id: " + transaction.Id);
            Debug.Log("transaction.State: " + transaction.State);
            Debug.Log("transaction.ProductId: " + transaction.ProductId);
            Debug.Log("transaction.Timestamp: " + transaction.Timestamp);
        }
    }
}
