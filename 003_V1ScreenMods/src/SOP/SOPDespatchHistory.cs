/*
 * Adds an archive view button and a barcode print button to the delivery history form, each behind
 * its own ini switches. The list lookup and click hookup run when either feature could be on. Both
 * buttons share ItemView, which is seeded from the first list row and replaced on each list click.
 * The view button passes the selected despatch number to Commons.DespatchDrillDown, and the
 * barcode button prints it through CommonRoutines.V1BarcodePrint against Despatch_Notes.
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
    // Amend delivery history screen
    //
    public class SOPDespatchHistory
    {
        /// <summary>
        /// Company code read once at construction and sent with each drill-down.
        /// </summary>
        string Co_Code = CommonRoutines.FunctionalCoCode();

        AmendableControl buttonPanel;
        int index;
        AmendableForm HistForm;
        Sage.Common.Controls.Button V1ViewButton;
        Sage.Common.Controls.Button V1BarcodeButton;

        /// <summary>
        /// A Sage.Common.Controls.List, unlike the Sage.ObjectStore list used on the amend despatch
        /// form.
        /// </summary>
        Sage.Common.Controls.List DespatchList; 
        SOPOrderDespatchReceiptItemView ItemView;

        public SOPDespatchHistory(AmendableForm Form)
        {

            HistForm = Form;
            // This check runs the shared setup when either feature is installed and either button
            // switch is "Y". The pairs need not match: archive installed with only the barcode
            // button switch on still runs it.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y" ||
                CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
                if (CommonRoutines.GetIniValue("BarcodeFormButtons", "ViewDespatchNote", CommonRoutines.GetIniPath()) == "Y" ||
                    CommonRoutines.GetIniValue("DrillDownFormButtons", "ViewDespatchNote", CommonRoutines.GetIniPath()) == "Y")
                {
                    buttonPanel = HistForm.FindControlByName("buttonPanel");
                    DespatchList = HistForm.FindControlByName("list").UnderlyingControl as Sage.Common.Controls.List;
                    // Seeds the selection with the first row so a button works before any click;
                    // an empty list leaves it null.
                    if (DespatchList.Items.Count > 0)
                        ItemView = DespatchList.Items[0].DataSource as SOPOrderDespatchReceiptItemView;

                     DespatchList.Click += new EventHandler(this.DespatchList_Click); 
                }
 
            // This block uses the buttonPanel found above. Its own test implies the shared setup
            // ran, since DbArchiveInstalled and the drill-down ViewDespatchNote entry being "Y"
            // also satisfy both halves of that check.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y")
                if (CommonRoutines.GetIniValue("DrillDownFormButtons", "ViewDespatchNote", CommonRoutines.GetIniPath()) == "Y")
                {
                    try
                    {
                        index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                        V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                        V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                        V1ViewButton.Click += new EventHandler(this.V1ViewButton_Click);
                    }
                    catch (Exception e)
                    {
                        CommonRoutines.DoMessage("Failed to add button to Despatch History.  " + e.Message, true, true);
                    }
                }

                if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (CommonRoutines.GetIniValue("BarcodeFormButtons", "ViewDespatchNote", CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            // The panel is fetched again here, so this block does not rely on the
                            // archive block having run.
                            buttonPanel = HistForm.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1BarcodeButton");
                            V1BarcodeButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1BarcodeButton.Text = CommonRoutines.GetIniValue("BarcodeFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                            V1BarcodeButton.Click += new EventHandler(this.V1BarcodeButton_Click);

                          }
                        catch (Exception e)
                        {
                            CommonRoutines.DoMessage("Failed to add barcode button to Despatch History. " + e.Message, true, true);
                        }

                    }
                }



            return;
        }
        private void DespatchList_Click(object sender, EventArgs e)
        {
            // A click that leaves no focused row clears the selection; unlike the amend forms,
            // these buttons do not fall back to the first row afterwards.
            ItemView = DespatchList.FocusedItem?.DataSource as SOPOrderDespatchReceiptItemView;
    
        }
        //
        //this gets the button click in the delivery history form
        //
        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // No fallback here: a null selection only shows the message.
            if (ItemView == null)
            {
               CommonRoutines.DoMessage("No delivery selected", true, true);
                return;
            }

        Commons.DespatchDrillDown(ItemView.DespatchReceiptNo.ToString(), Co_Code);
        }
        //
        //this prints the latest barcode in the delivery history form
        //
        private void V1BarcodeButton_Click(object sender, EventArgs e)
        {
            if (ItemView == null)
            {
                CommonRoutines.DoMessage("No Despatch note selected", true, true);
                return;
            }
            // The same selected row feeds both buttons, so the barcode printed matches the note
            // the view button would open.
            string DespatchNo = ItemView.DespatchReceiptNo;
            CommonRoutines.V1BarcodePrint("Despatch_Notes", DespatchNo);
            return;

 
        }

    }

}
