/*
 * Sends the document number of each purchase order saved on the form to V1BarcodePrint under
 * "Purchase_Orders". The constructor subscribes to the form's EndSave event only when the
 * BarcodingInstalled and PurchaseOrder ini values both read "Y". The handler then reads the order
 * from the form's bound objects.
 */
using System.Windows.Forms;
using System.Data.Odbc;
using Sage.Common;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.Common.Amendability;
using Sage.Accounting.POP;
using System.Collections;


namespace V1ScreenMods.POP
{
    public class AddPurchaseOrder
    {
        private AmendableForm AddOrderForm;
        private POPOrder POPOrder;

        public AddPurchaseOrder(AmendableForm Form)
        {
            // Hook into creating an PO so we can print a barcode label
            AddOrderForm = Form;
            
            if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "BarcodingInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("BarcodeonSave", "PurchaseOrder", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    // Add in end save
                    AddOrderForm.EndSave += new EndSaveHandler(AddOrderForm_EndSave);
                }
        }
        private void AddOrderForm_EndSave(bool b)
        {
            // Relies on the second bound object being the POPOrder. Any other object makes the
            // as-cast null, and the next line then throws.
            POPOrder = AddOrderForm.BoundObjects[1] as POPOrder;
            V1ScreenMods.Common.CommonRoutines.V1BarcodePrint("Purchase_Orders", POPOrder.DocumentNo);  
        }

    }
}
