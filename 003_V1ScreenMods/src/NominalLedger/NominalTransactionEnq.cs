/*
 * Adds a view button to the nominal transaction enquiry form when the ini flags enable it. The
 * button opens the archived image of a purchase transaction chosen in either the current or the
 * historical transactions list. Click handlers on the two lists record the focused row, and only
 * the most recent selection is kept. The button handler turns that row into a QueryData search and
 * passes it to CommonRoutines.V1ImageDrillDown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sage.Accounting.NominalLedger;


namespace V1ScreenMods.NominalLedger
{
    /// <summary>
    /// One instance is tied to one form and holds the list selection between the list clicks and
    /// the button click.
    /// </summary>
    public class NominalTransactionEnq
    {
        #region Global Variables
        //Working file defintion
        Sage.Common.Amendability.AmendableForm NomForm;
        Sage.Common.Controls.List NominalTransList;
        Sage.Common.Controls.List HistoryTransList;
        /// <summary>
        /// Both start null. After a list click at most one is set, because each click handler
        /// clears the other.
        /// </summary>
        Sage.Accounting.NominalLedger.Views.NominalAccountPostedView NLListLine = null;
        Sage.Accounting.NominalLedger.Views.NominalAccountDeletedView NLHistLine = null;
        Sage.Common.Controls.Button V1ViewButton;
        Sage.Common.Amendability.AmendableControl buttonPanel;
        //Application Global variables
        String Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();
        String Co_Name = V1ScreenMods.Common.CommonRoutines.FunctionalCompanyName();
        Int32 index;
        #endregion
        #region Start
        /// <summary>
        /// The ini file must exist and both DbArchiveInstalled and NomTransactionEnq must be "Y".
        /// Otherwise no handlers or button are added and the form is left unchanged. Controls are
        /// found by their form names, and the button caption comes from ButtonText.
        /// </summary>
        public NominalTransactionEnq(Sage.Common.Amendability.AmendableForm Form)
        {
            NomForm = Form;
            // Start of generic things for all objects
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "NomTransactionEnq", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        NominalTransList = NomForm.FindControlByName("currenttransactionsList").UnderlyingControl as Sage.Common.Controls.List;
                        NominalTransList.Click += new EventHandler(NominalTransGrid_Click);
                        HistoryTransList = NomForm.FindControlByName("historicaltransactionsList").UnderlyingControl as Sage.Common.Controls.List;
                        HistoryTransList.Click += new EventHandler(HistoryTransList_Click);
                        buttonPanel = NomForm.FindControlByName("buttonPanel");
                        //create a new button and add it to the form
                        index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                        //get the underlying button
                        V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                        V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                        V1ViewButton.Click += new EventHandler(V1ViewButton_Click);

                    }
                }
            }
        }
        #endregion
        #region Button Click section

        /// <summary>
        /// Archive_Tag names the archive field to search and defaults to "URN". Sage_Field chooses
        /// the transaction value that is sent: the URN, the Reference, or the SecondReferenceNo of
        /// the first posted purchase entry with the same URN and date. Any other Sage_Field value
        /// leaves Srch1 null, and V1ImageDrillDown then reports an empty search.
        /// </summary>
        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            string V1_PI_DessTable = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Purchase_Invoices_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            string V1_PI_Tag = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Archive_Tag", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            string V1_PI_UniqueField = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Sage_Field", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            if (NLListLine == null && NLHistLine == null) V1ScreenMods.Common.CommonRoutines.DoMessage("No transaction selected", true, true);
            else
            {
                Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntries entries = null;
                // Entries are fetched for whichever row is selected but are only read when
                // Sage_Field is SecondReference.
                if (NLListLine != null) entries = Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntriesFactory.Factory.FetchEntriesWithURNAndDate(NLListLine.URN, NLListLine.InstrumentDate);
                if (NLHistLine != null) entries = Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntriesFactory.Factory.FetchEntriesWithURNAndDate(NLHistLine.URN, NLHistLine.InstrumentDate);

                if (V1_PI_Tag.Length == 0) V1_PI_Tag = "URN";
                if (V1_PI_UniqueField.Length == 0) V1_PI_UniqueField = "URN";

                V1ScreenMods.Common.CommonRoutines.QueryData Querydata = new V1ScreenMods.Common.CommonRoutines.QueryData();
                if (NLListLine == null && NLHistLine == null)
                {
                    V1ScreenMods.Common.CommonRoutines.DoMessage("Please select a transaction", true, true);
                }
                else
                {
                    if (NLListLine != null)
                    {
                        // Source is compared by its name, so only the two purchase sources pass.
                        // For other rows the message is shown, yet the drill-down still runs with
                        // Srch1 null and stops at its own empty-search check.
                        if (NLListLine.Source.ToString() == "LedgerPOP" | NLListLine.Source.ToString() == "LedgerPurchase")
                        {
                            switch (V1_PI_UniqueField)
                            {

                                case "URN":
                                    Querydata.Srch1 = NLListLine.URN.ToString();
                                    break;
                                case "Reference":
                                    Querydata.Srch1 = NLListLine.Reference;
                                    break;
                                case "SecondReference":
                                    Querydata.Srch1 = ((Sage.Accounting.TradeLedger.TradingAccountEntry)entries.First).SecondReferenceNo;
                                    break;
                            }
                            // The date is sent as two-digit day, month and year separated by
                            // slashes, with no time part.
                            Querydata.DocDate = NLListLine.InstrumentDate.ToString("dd/MM/yy");
                        }
                        else
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Transaction is not a purchase invoice", true, true);
                    }
                    if (NLHistLine != null)
                    {
                        if (NLHistLine.Source.ToString() == "LedgerPOP" | NLHistLine.Source.ToString() == "LedgerPurchase")
                        {
                            switch (V1_PI_UniqueField)
                            {

                                case "URN":
                                    Querydata.Srch1 = NLHistLine.URN.ToString();
                                    break;
                                case "Reference":
                                    Querydata.Srch1 = NLHistLine.Reference;
                                    break;
                                case "SecondReference":
                                    Querydata.Srch1 = ((Sage.Accounting.TradeLedger.TradingAccountEntry)entries.First).SecondReferenceNo;
                                    break;
                            }
                            Querydata.DocDate = NLHistLine.InstrumentDate.ToString("dd/MM/yy");
                        }
                        else
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Transaction is not a purchase invoice", true, true);
                    }
                    if (Querydata != null)
                    {
                        // Fld1 is the archive field name from Archive_Tag, paired with the Srch1
                        // value chosen above.
                        Querydata.Fld1 = V1_PI_Tag;
                        Querydata.ArchTable = V1_PI_DessTable;
                        Querydata.Co_Code = Co_Code;
                        Querydata.Co_Name = Co_Name;
                        V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Querydata);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Clicks on an empty list are ignored. The focused row's data source is cast with as, so a
        /// row of another type leaves NLHistLine null.
        /// </summary>
        void HistoryTransList_Click(object sender, EventArgs e)
        {
            if (HistoryTransList.Items.Count > 0)
            {
                NLHistLine = HistoryTransList.FocusedItem.DataSource as Sage.Accounting.NominalLedger.Views.NominalAccountDeletedView;
                NLListLine = null;
            }
        }
        /// <summary>
        /// Mirrors the historical handler for the current transactions list, clearing the
        /// historical selection so the button uses this row.
        /// </summary>
        void NominalTransGrid_Click(object sender, EventArgs e)
        {
            if (NominalTransList.Items.Count > 0)
            {
                NLListLine = NominalTransList.FocusedItem.DataSource as Sage.Accounting.NominalLedger.Views.NominalAccountPostedView;
                NLHistLine = null;
            }
        }
    }
}
