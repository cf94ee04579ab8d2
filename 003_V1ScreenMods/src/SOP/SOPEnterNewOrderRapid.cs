using System;
using System.Windows.Forms;
using System.Data;  // needed for datarows etc.

using Sage.Common.Messaging;
using Sage.Common.Plugin;
using Sage.Common.Amendability;
using Sage.Common.Controls;

using Sage.ObjectStore.Controls;
using Sage.Accounting.SOP;
using Sage.Accounting.DataAccess;
using Sage.ObjectStore; 
using Sage.Utils.Logic;

using V1ScreenMods.Common;

namespace V1ScreenMods.SOP
{
    //
    // Simple module to call the print routine
    // 
    public class SOPEnterNewOrderRapid
    {
        /// <summary>
        /// Prints the order barcode once a new order has been given its document number.
        /// </summary>
        AmendableForm form = null;

        /// <summary>The handler of the form opened last; a new form's replaces it.</summary>
        static MessageHandler subscribed;
     
        public SOPEnterNewOrderRapid(AmendableForm _form)
        {
            form = _form;


            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
                if (CommonRoutines.GetIniValue("BarcodeonSave", "SalesOrder", CommonRoutines.GetIniPath()) == "Y")
                {
                    MessageService m = MessageService.GetInstance();
                    // This subscription is to the global message service, not to this form, so it
                    // is not removed when the form closes; the next form opened replaces it.
                    if (subscribed != null) m.Unsubscribe(SOPLedgerMessageSource.DocumentNumberAssignedSource, subscribed);
                    subscribed = new MessageHandler(OrderPostSource);
                    m.Subscribe(SOPLedgerMessageSource.DocumentNumberAssignedSource, subscribed);
                }

            return;

        }

        /// <summary>
        /// This Routine Gets Called when the print order is clicked.  It is a Callback system
        /// </summary>

        private Response OrderPostSource(object sender,
           MessageArgs eventArgs)
        {

            // The sender is cast directly to SOPOrder; a sender of any other type throws here.
            SOPOrder SOPOrder = (SOPOrder)sender;
            // The number is shown before printing, so the user sees which order the barcode
            // belongs to.
            CommonRoutines.DoMessage("Order number is : " + SOPOrder.DocumentNo.ToString(), true,false);
            CommonRoutines.V1BarcodePrint("Sales_Orders", SOPOrder.DocumentNo.ToString());

            return new Response(ResponseArgs.Empty);
        } // End of callback


    }

}
