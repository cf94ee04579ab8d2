/*
 * Prints a barcode when a purchase invoice or credit note is saved. Only when both ini flags equal
 * "Y", the constructor attaches one click handler to both the Save and Save-and-retain buttons.
 * The handler reads the form's first bound object as an invoice or a credit note instrument,
 * according to the type string given at construction. It then prints with a URN one below that
 * instrument's current posting reference.
 */
using System;
using System.Windows.Forms;

using Sage.Accounting;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.PurchaseLedger.Messaging;
using Sage.Accounting.SystemManager;
using Sage.Common.Amendability;
using Sage.ObjectStore.Controls;
using Sage.Common.Collections.Generic;
using Sage.Common.Controls;
using Sage.Common.Data;
using Sage.Common.Messaging;
using Sage.Common.UI;
using Sage.Common.Syntax;
using Sage.ObjectStore;
using V1ScreenMods.Common;

namespace V1ScreenMods.PurchaseLedger
{
	public class PurchaseInvoice
	{
		private AmendableForm PLInvForm;
		private AmendableControl cmdSave;
		private AmendableControl cmdSaveRetain;
		private PurchaseInvoiceInstrument PIInst;
		private PurchaseCreditNoteInstrument PCrInst;
		
		private string Co_Code;
		private string URN;
		private string CrInv;

		public PurchaseInvoice(AmendableForm Form, string ThisCrInv)
		{
			PLInvForm = Form;
			// Exactly "Invoice" selects the invoice path in cmdSave_Click; any other value, null
			// included, is read as a credit note.
			CrInv = ThisCrInv;
			Co_Code = CommonRoutines.FunctionalCoCode();
			if (CommonRoutines.GetIniValue("General","BarcodingInstalled",CommonRoutines.GetIniPath())=="Y")
				{
				if (CommonRoutines.GetIniValue("BarcodeonSave","PurchaseInvoiceEntry",CommonRoutines.GetIniPath())=="Y")
					{
                    cmdSave = Form.FindControlByName("saveButton");
                    cmdSave.Click += new EventHandler(cmdSave_Click);
                    cmdSaveRetain = Form.FindControlByName("saveRetainButton");
                    cmdSaveRetain.Click += new EventHandler(cmdSave_Click);
					}
				}
		}

        private void cmdSave_Click(object sender, EventArgs e)
        {
            long SavedURN;
            PostedPurchaseAccountEntries outEntries = null;

            if(CrInv == "Invoice")
				{
                // The as cast yields null when the bound object is another type, and the next line
                // then throws NullReferenceException.
                PIInst = PLInvForm.BoundObjects[0] as PurchaseInvoiceInstrument;
                // The URN printed is one below the current posting reference: a URN of 1501 prints
                // 1500.
                SavedURN = PIInst.PostingReference.URN - 1;
                URN = SavedURN.ToString();
                outEntries = PostedPurchaseAccountEntriesFactory.Factory.FetchEntriesWithURNAndDate(SavedURN, PIInst.InstrumentDate);
				}
			else
				{
				PCrInst = PLInvForm.BoundObjects[0] as PurchaseCreditNoteInstrument;
                SavedURN = PCrInst.PostingReference.URN - 1;
                URN = SavedURN.ToString();
                outEntries = PostedPurchaseAccountEntriesFactory.Factory.FetchEntriesWithURNAndDate(SavedURN, PCrInst.InstrumentDate);
			}
            CommonRoutines.V1BarcodePrint("Purchase_Invoices", URN);
        }
	}
}
