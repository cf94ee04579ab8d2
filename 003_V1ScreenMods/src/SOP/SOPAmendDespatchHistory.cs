/*
 * Adds an archive view button to the despatch amendment history form. Once the two ini switches
 * pass, it hooks the grid's click to remember the clicked SOPAmendDespatchItem. The button passes
 * that item's DespatchNoteNo to Commons.DespatchDrillDown, falling back to the first grid row when
 * nothing was clicked. Unlike the amend despatch form, no row is picked at construction.
 */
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

using V1ScreenMods.Common;

namespace V1ScreenMods.SOP
{
    //
    // Amend the Despatch Inquiry form
    // 
    public class SOPAmendDespatchHistory
    {
        /// <summary>
        /// Company code read once at construction and sent with each drill-down.
        /// </summary>
        string Co_Code = CommonRoutines.FunctionalCoCode();

        AmendableControl buttonPanel;
        int index;
        AmendableForm AmendHistoryForm;
        Sage.Common.Controls.Button V1ViewButton;

        Grid DespatchAmendHistoryGrid;
        SOPAmendDespatchItem DespatchAmendItem;

        public SOPAmendDespatchHistory(AmendableForm Form)
        {

            AmendHistoryForm = Form;

            // Both entries must be exactly "Y"; otherwise neither the button nor the grid handler
            // is added.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) != "Y")
                return;

            if (CommonRoutines.GetIniValue("DrillDownFormButtons", "AmendDespatchNoteHistory", CommonRoutines.GetIniPath()) != "Y")
                return;

            buttonPanel = AmendHistoryForm.FindControlByName("buttonPanel");
            // The grid lookup and click hookup happen outside the try block, so only failures
            // while adding the button reach the message.
            DespatchAmendHistoryGrid = AmendHistoryForm.FindControlByName("grid").UnderlyingControl as Grid;

            DespatchAmendHistoryGrid.Click += new EventHandler(this.DespatchAmendHistoryGrid_Click);

            try
            {

                // Add gives the new control's index in the panel, which is used to reach the
                // underlying Button.
                index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                V1ViewButton.Click += new EventHandler(this.V1ViewButton_Click);
            }
            catch (Exception e)
            {
                CommonRoutines.DoMessage("Failed to add button to Despatch Amend.  " + e.Message, true, true);
            }

            return;
        }
        private void DespatchAmendHistoryGrid_Click(object sender, EventArgs e)
        {
            // A click that leaves no focused row leaves nothing selected.
            DespatchAmendItem = DespatchAmendHistoryGrid.FocusedItem?.DataSource as SOPAmendDespatchItem;

        }
        //
        //this gets the button click in the amend despatch inquiry form
        //
        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // If no row has been clicked yet, or the last click focused none, fall back to the
            // first row when the grid has any.
            if (DespatchAmendItem == null)
            {
                if (DespatchAmendHistoryGrid.Items.Count > 0)
                    DespatchAmendItem = DespatchAmendHistoryGrid.Items[0].DataSource as SOPAmendDespatchItem;
            }

            // An empty grid, or a row bound to another type, leaves this null, so the message is
            // shown and no lookup runs.
            if (DespatchAmendItem == null)
            {
                CommonRoutines.DoMessage("No delivery selected in the grid", true, true);
                return;
            }
            Commons.DespatchDrillDown(DespatchAmendItem.DespatchNoteNo, Co_Code);
        }


    }

}
