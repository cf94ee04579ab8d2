/*
 * Adds a button to the form's button panel that sends a GRN_NO query on GOODS_RECEIVED_NOTES to
 * V1ImageDrillDown. Setup needs the ini file, with the DbArchiveInstalled and
 * DeliveryDespatchHistory values set to "Y". The selected row is kept in pjm2. The constructor
 * seeds it from the first list item and enables the button when the list has rows, and each click
 * on a focused row replaces it. Only the document number is searched, with no date.
 */
using System;
using System.Collections.Generic;
using Sage.Common.Amendability;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.Accounting.POP;
using System.Data.Odbc;
using V1ScreenMods;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore;
using Sage.Accounting.POP.Views;

namespace V1ScreenMods.POP
{
    public class DeliveryDespatchHistory
    {
        private Sage.Common.Amendability.AmendableForm HistoryGRNForm;
        private Sage.Common.Amendability.AmendableControl buttonPanel;
        private Sage.Common.Controls.Button V1ViewButton;
        private int index = 0;
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();
        private Sage.ObjectStore.Controls.List GRNList;
        /// <summary>
        /// Set from the first row at setup and from the focused row on each list click. It stays
        /// null while the list is empty, which is why the button starts disabled.
        /// </summary>
        private POPReceiptReturnView pjm2;

        public DeliveryDespatchHistory(AmendableForm Form)
        {
            HistoryGRNForm = Form;
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "DeliveryDespatchHistory", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            GRNList = HistoryGRNForm.FindControlByName("list").UnderlyingControl as Sage.ObjectStore.Controls.List;
                            GRNList.Click += new EventHandler(GRNList_Click);
                        }
                        catch (Exception)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to find the grid", true, true);
                        }

                        try
                        {
                            buttonPanel = HistoryGRNForm.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                            V1ViewButton.Enabled = false;
                            // The count is checked at construction only, so rows present later
                            // reach pjm2 only through the click handler.
                            if (GRNList.Items.Count > 0)
                            {
                                // The first row stands in as the selection, so the button works
                                // before any click.
                                pjm2 = GRNList.Items[0].DataSource as POPReceiptReturnView;
                                V1ViewButton.Enabled = true;
                            }
                            
                        }
                        catch (Exception e)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to add button to GRN amend form" + e.Message, true, true);
                        }
                    }
                }
            }
        }
        private void GRNList_Click(Object sender, System.EventArgs e)
        {
            // A click outside the rows selects nothing.
            if (GRNList.FocusedItem == null) return;
            // The grid has been clicked so should be selecting a line.
            V1ViewButton.Enabled = true;
            pjm2 = GRNList.FocusedItem.DataSource as POPReceiptReturnView;
        }
        /// <summary>
        /// Besides the table and company code, only Fld1 and Srch1 are filled; no DocDate is set
        /// here.
        /// </summary>
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
            Q.ArchTable = "GOODS_RECEIVED_NOTES";
            Q.Co_Code = Co_Code;
            Q.Fld1 = "GRN_NO";
            Q.Srch1 = pjm2.DocumentNo;
            V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);
        }
    }
}
