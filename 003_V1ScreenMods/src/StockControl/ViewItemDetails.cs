/*
 * Adds an extra button to an amendable stock form's button panel when INI settings allow it. The
 * constructor stores the form, shows a message, then checks two INI values in turn. Only when both
 * read "Y" does it find the control named "buttonPanel", add a Sage button there, label it and
 * hook its click handler. Any exception during that setup is caught and reported through
 * CommonRoutines.DoMessage instead of being thrown.
 */
using System;
using Sage.Common.Amendability;
using Sage.Accounting.Commercials;
using Sage.Common.Controls;
using Sage.Common.Data;
using Sage.ObjectStore;
using V1ScreenMods.Common;
using Sage.Accounting.Financials;

namespace V1ScreenMods.StockControl
{
    public class ViewItemDetails
    {
        AmendableForm StockForm;

        Button V1ViewButton;
        AmendableControl buttonPanel;
        int index;

        Button btnTestClick;
        public ViewItemDetails(AmendableForm form)
        {
            StockForm = form;
            System.Windows.Forms.MessageBox.Show("Here we are");
            // Both flags must compare equal to "Y" exactly; any other value leaves the form
            // unchanged.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath() ) == "Y")
            {
                if(CommonRoutines.GetIniValue("DrillDownFormButtons","ViewStock", CommonRoutines.GetIniPath()) == "Y") {

                    try
                    {
                                buttonPanel = StockForm.FindControlByName("buttonPanel");
                                // Add returns the new control's position in the panel's
                                // collection, which the next line uses to reach the underlying
                                // Button.
                                index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                                V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Button;
                                V1ViewButton.Text = "PJTest";
                                V1ViewButton.Click += V1ViewButton_Click;
                                if (btnTestClick != null)
                                {
                                    btnTestClick.Click += BtnTestClick_Click;
                                }
                    }
                    catch (Exception e)
                    {
                        CommonRoutines.DoMessage("Failed to add button to Amend Purchase Order" + e.Message, true, true);
                    }                   

                }
            }

        }

        private void BtnTestClick_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show("You have Click on Test Button!");
        }

        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // Each click on the added button shows this fixed message.
            System.Windows.Forms.MessageBox.Show("Clicked");
        }
    }
}
