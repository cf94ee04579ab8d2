/*
 * Adds an archive view button to the amend despatch form and tracks which despatch line the user
 * picked. The constructor stops early unless both ini switches are "Y", then hooks the stockList
 * click and adds the button. The list click and the button click share the ItemView field. When
 * nothing usable was clicked, the button falls back to the first list item, then hands that line's
 * despatch receipt number to Commons.DespatchDrillDown.
 */
using System;
using System.Collections.Generic;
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
using Sage.Accounting.SOP.Views;


using V1ScreenMods.Common;

namespace V1ScreenMods.SOP
{
    //
    // contains all the code to amend the Amend despatch form
    //
    public class SOPAmendDespatch
    {
        /// <summary>
        /// Read once per instance, when the form is amended, and passed with every drill-down.
        /// </summary>
        string Co_Code = CommonRoutines.FunctionalCoCode();

        AmendableControl buttonPanel;
        int index;
        AmendableForm AmendForm;
        Sage.Common.Controls.Button V1ViewButton;

        SOPDespatchReceiptItemView ItemView;
        Sage.ObjectStore.Controls.List DespatchAmendList;


        public SOPAmendDespatch(AmendableForm Form)
        {

            AmendForm = Form;

            // Any value other than exactly "Y", including an empty or missing entry, leaves the
            // form untouched.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) != "Y")
                return;

            if (CommonRoutines.GetIniValue("DrillDownFormButtons", "AmendDespatchNote", CommonRoutines.GetIniPath()) != "Y")
                return;

            buttonPanel = AmendForm.FindControlByName("buttonPanel");
            // These lookups and the list click hookup sit outside the try block, so only a failure
            // while adding the button is reported through DoMessage.
            DespatchAmendList = AmendForm.FindControlByName("stockList").UnderlyingControl as Sage.ObjectStore.Controls.List;

            DespatchAmendList.Click += new EventHandler(this.DespatchAmendList_Click);

            try
            {


                // Add returns the new control's position in the panel, which is used next to reach
                // the underlying Button.
                index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                V1ViewButton.Click += new EventHandler(this.V1ViewButton_Click);
            }
            catch (Exception e)
            {
                CommonRoutines.DoMessage("Failed to add button 2 to Despatch Amend.  " + e.Message, true, true);
            }

            // Seeds the selection with the first row, so pressing the button before clicking the
            // list still has a despatch.
            if (DespatchAmendList.Items.Count > 0)
                ItemView = DespatchAmendList.Items[0].DataSource as SOPDespatchReceiptItemView;


            return;
        }
        private void DespatchAmendList_Click(object sender, EventArgs e)
        {
            // A click with no focused item sets ItemView to null, and the button then falls back
            // to the first row.
            ItemView = DespatchAmendList.FocusedItem?.DataSource as SOPDespatchReceiptItemView;

        }
        //
        //this gets the button click in the amend despatch form
        //
        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // Re-seeding here covers a list that was empty at construction and filled later.
            if (ItemView == null)
            {
                if (DespatchAmendList.Items.Count > 0)
                    ItemView = DespatchAmendList.Items[0].DataSource as SOPDespatchReceiptItemView;
            }

            if (ItemView == null)
                CommonRoutines.DoMessage("No despatch is selected", true, true);
            else
            {
                Commons.DespatchDrillDown(ItemView.DespatchReceiptNo.ToString(), Co_Code);
            }

        }


    }

}
