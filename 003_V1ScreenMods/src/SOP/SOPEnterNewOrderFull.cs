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
    // Main screen where an order is entered - loads when Sales orders is clicked
    //
    public class SOPEnterNewOrderFull
    {
        AmendableForm OrderForm;

        /// <summary>
        /// Has the SOPOrderReturn type but is first filled from BoundObjects[0] as SOPOrder.
        /// </summary>
        SOPOrderReturn SOPOrder; 

        /// <summary>The handler of the form opened last; a new form's replaces it.</summary>
        static MessageHandler subscribed;
        
        public SOPEnterNewOrderFull(AmendableForm Form)
        {

            OrderForm = Form;

            SOPOrder = OrderForm.BoundObjects[0] as SOPOrder; 

            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
                if (CommonRoutines.GetIniValue("BarcodeonSave", "SalesOrder", CommonRoutines.GetIniPath()) == "Y")
                {
                    // Same global subscription as on the rapid entry form; if both forms load,
                    // each handler prints its own barcode.
                    MessageService m = MessageService.GetInstance();
                    if (subscribed != null) m.Unsubscribe(SOPLedgerMessageSource.DocumentNumberAssignedSource, subscribed);
                    subscribed = new MessageHandler(OrderPostSource);
                    m.Subscribe(SOPLedgerMessageSource.DocumentNumberAssignedSource, subscribed);
                }

            return;
        }

        /// <summary>
        /// No control's Click event is hooked to this method anywhere in this file.
        /// </summary>
        private void cmdSave_Click(object sender, EventArgs e)
        {
            SOPOrder = OrderForm.BoundObjects[1] as SOPOrderReturn;

            CommonRoutines.DoMessage("SaveFileDialog Button", true,false);

 
        }
        /// <summary>
        /// This Routine Gets Called when the print order is clicked.  It is a Callback system
        /// </summary>

        private Response OrderPostSource(object sender,
           MessageArgs eventArgs)
        {

            // Runs for every order that gets a number while subscribed, not only orders from this
            // form.
            SOPOrder SOPOrder = (SOPOrder)sender;
            CommonRoutines.DoMessage("Order number is : " + SOPOrder.DocumentNo.ToString(), true, false);
            CommonRoutines.V1BarcodePrint("Sales_Orders", SOPOrder.DocumentNo.ToString());

            return new Response(ResponseArgs.Empty);
        } // End of callback


    }


}
