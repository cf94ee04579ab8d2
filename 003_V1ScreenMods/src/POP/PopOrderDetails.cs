/*
 * Adds a button to the form's button panel that sends a query for the bound order to
 * V1ImageDrillDown. The button is added only when the ini file exists and both the
 * DbArchiveInstalled and POPOrderDetails values are "Y", and any failure is shown through
 * DoMessage. On each press the handler reads the Purchase_Orders_Table value again and takes the
 * order from the second bound object. It then sends the order's document number and date.
 */
using System;
using Sage.Common.Amendability;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.Accounting.PurchaseLedger;
using System.Collections;
using Sage.Accounting.POP;
using System.Data.Odbc;
using V1ScreenMods;

namespace V1ScreenMods.POP
{
    public class PopOrderDetails
    {
        /// <summary>
        /// This is used to have a drill button on the Amend Purchase Order Details Form
        /// </summary>
        private AmendableForm POPDetailsForm;
        private POPOrderReturn PopOrder;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index = 0;
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();

        public PopOrderDetails(AmendableForm Form)
        {
            POPDetailsForm = Form;

            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "POPOrderDetails", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            buttonPanel = POPDetailsForm.FindControlByName("buttonPanel");
                            // Add returns the new button's index in the panel, and the next line
                            // uses it to reach the button.
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        }
                        catch (Exception e)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to add button to POP Order Details" + e.Message, true, true);
                        }
                    }
                }

            }       

        }
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            // JALVERIA Drill down enquiry view..
            string CurrentOrders = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Purchase_Orders_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            string ArchiveOrders = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Purchase_Invoices_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());

            // The form must hold a POPOrderReturn as its second bound object. It is read on each
            // press, so it follows whatever object is bound at that moment.
            PopOrder = POPDetailsForm.BoundObjects[1] as POPOrderReturn;
            V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
            // Only the first search pair is filled, keyed on DOCUMENT_NO.
            Q.ArchTable = CurrentOrders;
            Q.Co_Code = Co_Code;
            Q.Fld1 = "DOCUMENT_NO";
            Q.Srch1 = PopOrder.DocumentNo;
            // The date uses the dd/MM/yy form shared with the other screens' queries.
            Q.DocDate = PopOrder.DocumentDate.ToString("dd/MM/yy");
            V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);

        }
    }
}
