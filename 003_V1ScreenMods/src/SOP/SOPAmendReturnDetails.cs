/*
 * Adds an archive view button to the sales return details form when both ini switches are "Y".
 * Each click reads the form's second bound object as a SOPOrderReturn. It then sends that object's
 * document number and document date to CommonRoutines.V1ImageDrillDown against the Sales_Orders
 * archive table, so returns are looked up in the same table as orders.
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

using V1ScreenMods.Common;

namespace V1ScreenMods.SOP
{
    //
    // Amend sales order return details 
    //
    public class SOPAmendReturnDetails
    {
        string Co_Code = CommonRoutines.FunctionalCoCode();

        Sage.Common.Controls.Button V1ViewButton;
        AmendableControl buttonPanel;
        AmendableForm Viewform; 
        SOPOrderReturn OrderObject;
        int index;


        public SOPAmendReturnDetails(AmendableForm Thisform)
        {

            Viewform = Thisform; 

            // The two ifs guard the whole try statement, so with either switch off the constructor
            // adds nothing and returns.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
             if (CommonRoutines.GetIniValue("DrillDownFormButtons", "ViewSalesReturn", CommonRoutines.GetIniPath()) == "Y")
            try
            {
           
            buttonPanel = Viewform.FindControlByName("buttonPanel");

            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
            V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
            V1ViewButton.Click += new EventHandler(this.V1ViewButton_Click);
            }
          catch (Exception e)
          {
             CommonRoutines.DoMessage("Failed to add button to Sales Order Amend" + e.Message, true, true);
          }
            return;
        }

        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // Read at click time, so the lookup uses the object bound when the button is pressed
            // rather than one captured at construction.
            OrderObject = Viewform.BoundObjects[1] as SOPOrderReturn;

            CommonRoutines.QueryData QryData = new CommonRoutines.QueryData();
            QryData.Co_Code = Co_Code;
            QryData.ArchTable = "Sales_Orders";
            QryData.Fld1 = "Document_No";
            QryData.Srch1 = OrderObject.DocumentNo;
            // Uses the same dd/MM/yy format as the order and despatch lookups.
            QryData.DocDate = OrderObject.DocumentDate.ToString("dd/MM/yy");
            CommonRoutines.V1ImageDrillDown(QryData);
        }


    }
}
