/*
 * Adds a button that sends a query for a sales invoice transaction to V1ImageDrillDown, using the
 * table named by the Sales_Invoices_Table ini value. When the ini file exists and the
 * DbArchiveInstalled and ProjectCostingRevenue values are "Y", the constructor adds the button and
 * hooks clicks on the results list. Each list click stores the focused row in ProjTranLine. The
 * button handler searches on that row's URN and transaction date, but only when its type is a
 * sales invoice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Odbc;
using Sage.Common;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.Common.Amendability;
using Sage.Accounting.ProjectCosting;
using Sage.ObjectStore;
using Sage.Utils;
using Sage.ObjectStore.Controls;

namespace V1ScreenMods.ProjectCosting
{
    public class PCRevTransEnquiry
    {
        private AmendableForm ProjForm;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index = 0;
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();
        private Sage.Common.Controls.List ProjTranList;
        private PCRevenueTransactionView ProjTranLine;

        /// <summary>
        /// The button is added before the list is hooked. Setup has no try block, so an exception
        /// from a control lookup here passes to the caller.
        /// </summary>
        public PCRevTransEnquiry(AmendableForm Form)
        {
            ProjForm = Form;
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ProjectCostingRevenue", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        // Drill down imaging
                        buttonPanel = ProjForm.FindControlByName("buttonPanel");
                        index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                        V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                        V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                        V1ViewButton.Click += new EventHandler(V1ViewButton_Click);

                        ProjTranList = ProjForm.FindControlByName("transactionEnquiryResultList").UnderlyingControl as Sage.Common.Controls.List;
                        ProjTranList.Click += new EventHandler(ProjTranList_Click);
                    }
                }
            }
        }
        private void ProjTranList_Click(Object sender, System.EventArgs e)
        {
            // Null when no row has focus or the row is not a PCRevenueTransactionView. Each click
            // overwrites the previous choice.
            ProjTranLine = ProjTranList.FocusedItem?.DataSource as PCRevenueTransactionView;
        }
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            // JALVERIA Drill down enquiry view..
            string Arch_Table = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Sales_Invoices_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            if (ProjTranLine == null)
            {
                V1ScreenMods.Common.CommonRoutines.DoMessage("Please select a Sales Invoice line", true, true); 
            }
            else
            {
                // The type must match the exact text "Sales Invoice"; any other type gets the
                // message below.
                if (ProjTranLine.TransactionType == "Sales Invoice")
                {
                    V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
                    Q.ArchTable = Arch_Table;
                    Q.Co_Code = Co_Code;
                    Q.Fld1 = "URN";
                    // The row's URN is searched as text in the URN column.
                    Q.Srch1 = ProjTranLine.URN.ToString();
                    // The transaction date is sent in the dd/MM/yy form used by the other screens'
                    // queries.
                    Q.DocDate = ProjTranLine.TransactionDate.ToString("dd/MM/yy");
                    V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);
                }
                else
                {
                    V1ScreenMods.Common.CommonRoutines.DoMessage("Please Select a Sales Invoice Transaction", true, true);
                }
            }
        }
    }
}
