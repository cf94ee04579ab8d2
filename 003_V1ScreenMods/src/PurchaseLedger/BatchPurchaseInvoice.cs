/*
 * Hooks both save buttons of the purchase invoice or credit note entry form so that each save
 * prints a barcode. This happens only when barcoding and barcode-on-save are switched on in the
 * ini file. On save, the handler reads the bound instrument, takes one less than its posting
 * reference URN and sends that to the shared barcode print routine.
 */
using System;
using System.Collections;
using V1ScreenMods.Common;
using Sage.Common.Controls;
using Sage.Common.Amendability;
using Sage.Common.UI;
using Sage.Accounting.PurchaseLedger;
using Sage.ObjectStore;

using CommonRoutines = V1ScreenMods.Common.CommonRoutines;

namespace V1ScreenMods.PurchaseLedger
{
    public class BatchPurchaseInvoice
    {

        private AmendableControl cmdSave;
        private AmendableControl cmdSaveRetain;
        private PurchaseInvoiceInstrument PIInst;
        private PurchaseCreditNoteInstrument PCrInst;
        private AmendableForm PLInvForm;
        private string URN;
        private string CrInv;

        private string Co_Code = CommonRoutines.FunctionalCoCode();

        public BatchPurchaseInvoice(AmendableForm Form, string ThisCrInv)
        {
            this.PLInvForm = Form;
            // The type text decides which instrument is read on save. Exactly "Invoice" means an
            // invoice; any other value is treated as a credit note.
            this.CrInv = ThisCrInv;
            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("BarcodeonSave", "PurchaseInvoiceEntry", CommonRoutines.GetIniPath()) == "Y")
                { 
                    this.cmdSave = Form.FindControlByName("saveButton");
                    this.cmdSave.Click += new EventHandler(this.cmdSave_Click);  //Register the event handler
                    this.cmdSaveRetain = Form.FindControlByName("saveRetainButton");
                    // Save and save-and-retain share one handler, so both print the same way.
                    this.cmdSaveRetain.Click += new EventHandler(this.cmdSave_Click);  //Register the event handler
                }
            }
        }

        private void cmdSave_Click(object sender, EventArgs e) //Save button handler
        {
            if (this.CrInv == "Invoice")
            {
                // The first bound object is taken to be the instrument being saved.
                this.PIInst = this.PLInvForm.BoundObjects[0] as PurchaseInvoiceInstrument;
                // The printed value is the posting URN minus one; for example, a URN of 1001
                // prints "1000".
                long Glen = this.PIInst.PostingReference.URN - 1;
                URN = Glen.ToString();
            }
            else
            {
                this.PCrInst = this.PLInvForm.BoundObjects[0] as PurchaseCreditNoteInstrument;
                long Glen = this.PCrInst.PostingReference.URN-1;
                URN = Glen.ToString();
            
            }

            // Both branches feed the same print call under the "Purchase_Invoice" name.
            CommonRoutines.V1BarcodePrint("Purchase_Invoice", URN);

        }

    }
}
