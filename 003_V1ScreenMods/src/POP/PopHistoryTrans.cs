/*
 * Adds a button that sends a query for the selected invoice or credit note to V1ImageDrillDown.
 * When the ini file exists and DbArchiveInstalled is "Y", the constructor hooks clicks on the
 * list, and it adds the button only if POPTransHistory is also "Y". Each list click stores the
 * focused line and its supplier in shared fields. The button handler falls back to the first row
 * when nothing was clicked and checks both fields through POPTranSelected. Only then does it
 * search on document number and supplier reference.
 */
using System;
using System.Collections.Generic;
using Sage.Common.Amendability;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.Accounting.POP;
using System.Data.Odbc;
using V1ScreenMods;
using Sage.Accounting.PurchaseLedger;
using Sage.Common.Data;

namespace V1ScreenMods.POP
{
    public class PopHistoryTrans
    {
        private Sage.Common.Controls.List TransList;
        private Supplier supplier;
        /// <summary>
        /// Set by the list click handler, or from the first row by the button handler when still
        /// null. It is always set together with supplier.
        /// </summary>
        private POPInvoiceCreditLine POPListLine;
        private AmendableForm POPHistoryForm;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index = 0;
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();
        /// <summary>
        /// Only this screen puts a company name in its query; the others send the code alone.
        /// </summary>
        private string Co_Name = V1ScreenMods.Common.CommonRoutines.FunctionalCompanyName();


        public PopHistoryTrans(AmendableForm Form)
        {
            POPHistoryForm = Form;
            // Only set up if they are using a dbarchive..
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    try
                    {
                        TransList = POPHistoryForm.FindControlByName("list").UnderlyingControl as Sage.Common.Controls.List;
                        TransList.Click += new EventHandler(TransList_Click);
                    }
                    catch (Exception e)
                    {
                        V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to trap Supplier transaction select 2:" + e.Message, true, true);
                    }
                    // The list click hook above is set up whenever DbArchiveInstalled is "Y", even
                    // if this button value is off.
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "POPTransHistory", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {

                        try
                        {
                            buttonPanel = POPHistoryForm.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        }
                        catch (Exception e)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to add button to POP History" + e.Message, true, true);
                        }

                        // Check to see if barcoding also required
                        if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "BarcodingInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                        {
                            if (V1ScreenMods.Common.CommonRoutines.GetIniValue("BarcodeFormButtons", "POPTransHistory", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                            {

                            }
                        }
                    }
                }
            }
        }
        private void TransList_Click(Object sender, System.EventArgs e)
        {
            // Each click replaces the stored line; with no focused item it becomes null.
            POPListLine = TransList.FocusedItem?.DataSource as Sage.Accounting.POP.POPInvoiceCreditLine;
            // The supplier is reached through the order line; a line with no linked order
            // return leaves it unknown.
            supplier = POPListLine?.POPOrderReturnLine?.POPOrderReturn.Supplier;
        }
        /// <summary>
        /// Returns true only when both a line and its supplier are known. Otherwise it shows the
        /// message of the first failing check and returns false. The exceptions serve only to carry
        /// that message to the catch block.
        /// </summary>
        private bool POPTranSelected()
        {
            try
            {
                if (POPListLine == null)
                    throw new ApplicationException("Please select an invoice or Credit note from the list");
                if (supplier == null)
                    throw new ApplicationException("Supplier not selected");
                return true;
            }
                catch(Exception e1)
            {
                V1ScreenMods.Common.CommonRoutines.DoMessage(e1.Message, true, true);
                return false;
            }
        }
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            // JALVERIA Drill down enquiry view..
            string Arch_Table = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Purchase_Invoices_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            // Names the column used as the second search field. A null or empty ini value falls
            // back to SUPPLIER_CODE.
            string Arch_supcode = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Supplier_Number", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            if (string.IsNullOrEmpty(Arch_supcode))
            {
                Arch_supcode = "SUPPLIER_CODE";
            }
            // With nothing clicked, the first row is used, which covers a list holding a single
            // transaction. An empty list leaves both fields null, and the check below reports the
            // missing line.
            if (POPListLine == null)
            {
                // It may be there is only one line.. so let us try and get that
                if (TransList.Items.Count > 0)
                {
                    POPListLine = TransList.Items[0].DataSource as POPInvoiceCreditLine;
                    // The supplier comes from the order return behind the line, as in the click
                    // handler.
                    supplier = POPListLine?.POPOrderReturnLine?.POPOrderReturn.Supplier;
 
                } 
            }
            if (POPTranSelected())
            {
                V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
                Q.ArchTable = Arch_Table;
                Q.Co_Code = Co_Code;
                Q.Co_Name = Co_Name;
                Q.Fld1 = "Document_No";
                // Fld1 and Fld2 pair each column name with a search value: first the invoice or
                // credit number, then the supplier's source reference.
                Q.Srch1 = POPListLine.POPInvoiceCreditNo;
                Q.Fld2 = Arch_supcode;
                Q.Srch2 = supplier.SourceReference;
                Q.DocDate = POPListLine.InvoiceCreditDate.ToString("dd/MM/yy");
                V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);
            }
        }
    }
}
