/*
 * Prints a barcode for each purchase invoice or credit note committed from a purchase batch form.
 * The constructor finds the form's batch headers list and subscribes a handler to the
 * batch-item-committed message. Through the static handler field, a new manager removes the
 * previous form's subscription before adding its own, so one handler receives each message. The
 * handler prints only when both ini flags equal "Y", the committed item has a trade instrument,
 * and the list control was found as a List.
 */
namespace V1ScreenMods.PurchaseLedger
{
    using V1ScreenMods.Common;
    using System;
    using Sage.Common.Amendability;
    using Sage.Accounting.PurchaseLedger;
    using Sage.Accounting.TradeLedger;
    using Sage.Common.Messaging;
    using Sage.ObjectStore.Controls;
    using Sage.ObjectStore;
    using Sage.Common.Controls;

    public class PurchaseBatchTransactionManager
    {
        private AmendableForm PLBatchform;
        private Sage.ObjectStore.Controls.List batchList;
        private TradingInstrument instrument;

        private string EntryType;

        private MessageService ms = null;
        /// <summary>The handler of the form opened last; a new form's replaces it.</summary>
        private static MessageHandler subscribed;

        public PurchaseBatchTransactionManager(AmendableForm form)
        {
            PLBatchform = form;
            // The as cast leaves batchList null if the control is not a List, and the commit
            // handler then prints nothing.
            batchList = PLBatchform.FindControlByName("batchHeadersList").UnderlyingControl as Sage.ObjectStore.Controls.List;

            ms = MessageService.GetInstance();
            // Removing the previous handler first keeps one subscriber per message; without it
            // each form opened would add one more print for every commit.
            if (subscribed != null) ms.Unsubscribe(PurchaseLedgerMessageSource.BatchItemCommittedSource, subscribed);
            subscribed = BatchItemCommittedSource;
            ms.Subscribe(PurchaseLedgerMessageSource.BatchItemCommittedSource, subscribed);
        }

        private Sage.Common.Messaging.Response BatchItemCommittedSource(object sender, MessageArgs eventArgs)
        {
            // This is a direct cast, so a sender of any other type throws InvalidCastException
            // here.
            Sage.Accounting.PurchaseLedger.PendingPurchaseBatchItem PurchaseInst = (Sage.Accounting.PurchaseLedger.PendingPurchaseBatchItem)sender;

            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
            {
                if (CommonRoutines.GetIniValue("BarcodeonSave", "PurchaseBatchCommit", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (PurchaseInst.TradeInstrument != null)
                    {
                        if (batchList != null)
                        {
                            EntryType = PurchaseInst.TradeInstrument.EntryType.ToString();
                            // The enum value's name is compared, so only invoices and credit notes
                            // print; other entry types return without printing.
                            if (EntryType == "TradingAccountEntryTypeCreditNote" || EntryType == "TradingAccountEntryTypeInvoice")
                            {
                                instrument = PurchaseInst.TradeInstrument;
                                long URN = PurchaseInst.TradeInstrument.PostingReference.URN;
                                CommonRoutines.V1BarcodePrint("Purchase_Invoices", URN.ToString());
                            }
                        }
                    }
                }
            }
            // The same empty response is returned whether or not a barcode was printed.
            return new Response(ResponseArgs.Empty);
        }
    }
}
