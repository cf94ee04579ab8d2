/*
 * Adds a button to the form's button panel that hands a query for the order on screen to
 * V1ImageDrillDown. The table name comes from the Purchase_Orders_Table ini value. The button is
 * added only when the ini file exists and the DbArchiveInstalled and AmendPurchaseOrderDetails
 * values are "Y". Any failure while adding it is reported through DoMessage.
 */
using System;
using System.Windows.Forms;
using System.Data.Odbc;
using Sage.Common;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.Common.Amendability;
using Sage.Accounting.POP;
using System.Collections;


namespace V1ScreenMods.POP
{
    public class AmendPurchaseOrderDetails
    {
        private POPOrderReturn PopOrder;
        private AmendableForm AmendPOForm;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index = 0;
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();
        // Archive table
        private string POArchTable = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Purchase_Orders_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());

        public AmendPurchaseOrderDetails(AmendableForm Form)
        {
            AmendPOForm = Form;
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "AmendPurchaseOrderDetails", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            buttonPanel = Form.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);

                        }
                        catch (Exception e)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to add button to Amend Purchase Order" + e.Message, true, true);
                        }
                    }
                }
            }
        }
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
            // The order is read at press time rather than in the constructor, so it follows
            // whatever object is bound then. The second bound object must be a POPOrderReturn.
            PopOrder = AmendPOForm.BoundObjects[1] as POPOrderReturn;
            Q.ArchTable = POArchTable;
            Q.Co_Code = Co_Code;
            Q.Fld1 = "DOCUMENT_NO";
            Q.Srch1 = PopOrder.DocumentNo;
            // The date uses the same dd/MM/yy form as the other screens' queries.
            Q.DocDate = PopOrder.DocumentDate.ToString("dd/MM/yy");
            V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);
        }
    }
}
