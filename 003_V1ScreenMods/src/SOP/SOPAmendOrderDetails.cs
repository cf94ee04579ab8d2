/*
 * Adds up to two buttons to buttonPanel on the sales order amend form, each behind its own pair of
 * ini switches: an archive view button and a barcode print button. The view path keeps the order
 * number and document date in two string fields. Those fields are refreshed by the order number
 * text box's TextChanged, by the date picker's DateChanged and again on each view click, each time
 * from the SOPOrder bound to the text box. The barcode button instead reads the form's second
 * bound object and prints by its document number. A failure adding one button is reported and does
 * not stop the other block.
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
    // Main screen where an order is entered - loads when Sales orders is clicked
    //
    public class SOPAmendOrderDetails
    {
        /// <summary>
        /// Company code read once at construction and sent with each drill-down.
        /// </summary>
        string Co_Code = CommonRoutines.FunctionalCoCode();

        Sage.Common.Controls.MaskedTextBox orderNoMaskedTextBox;
        Sage.ObjectStore.Controls.DatePicker docDatePicker;

        Sage.Common.Controls.Button V1ViewButton;
        Sage.Common.Controls.Button V1BarcodeButton;

        AmendableControl buttonPanel;
        AmendableControl buttonPanelB;
        SOPOrderReturn SOPOrderReturn;
        AmendableForm AmendForm;
        int index;
        string OrderNostring;
        string DocDateString;

        public SOPAmendOrderDetails(AmendableForm _Amendform)
        {
            AmendForm = _Amendform;

            // The nested ifs need both values to be exactly "Y"; the barcode block below is tested
            // separately.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
                if (CommonRoutines.GetIniValue("DrillDownFormButtons", "SalesOrderAmend", CommonRoutines.GetIniPath()) == "Y")
                {
                   
                    try
                    {
                        buttonPanel = AmendForm.FindControlByName("buttonPanel");
                        index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                        V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                        V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                        V1ViewButton.Click += new EventHandler(this.V1ViewButton_Click);
                    }
                    catch (Exception e)
                    {
                        CommonRoutines.DoMessage("Failed to add button to Sales Order Amend" + e.Message, true, true);
                    }

                   // These control lookups come after the try block, so they still run when adding
                   // the view button failed, and an exception here is not caught by it.
                   docDatePicker = (Sage.ObjectStore.Controls.DatePicker)(AmendForm.FindControlByName("documentDatePicker")).UnderlyingControl;
                   orderNoMaskedTextBox = (Sage.Common.Controls.MaskedTextBox)(AmendForm.FindControlByName("orderNoMaskedTextBox")).UnderlyingControl;
                   orderNoMaskedTextBox.TextChanged += new EventHandler(orderNoMaskedTextBox_TextChanged);
                   // The view button also reads both values again when pressed.
                   docDatePicker.DateChanged += new EventHandler(docDatePicker_DateChanged);
                }

        // Independent of the archive switches: when both features are enabled, buttonPanel
        // receives two added buttons.
        if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y")
                if (CommonRoutines.GetIniValue("BarcodeonSave", "SalesOrder", CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {   
                            buttonPanelB = AmendForm.FindControlByName("buttonPanel");       
                           index = buttonPanelB.Controls.Add("Sage.Common.Controls.Button", "V1BarcodeButton");
                            V1BarcodeButton = buttonPanelB.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1BarcodeButton.Text = CommonRoutines.GetIniValue("BarcodeFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                            V1BarcodeButton.Click += new EventHandler(this.V1BarcodeButton_Click);
                        }
                        catch (Exception e)
                        {
                            CommonRoutines.DoMessage("Failed to add barcode button to Sales Order Amend" + e.Message, true, true);
                        }
                    }


            return;
        }
        private void V1BarcodeButton_Click(object sender, EventArgs e)
        {
            String OrderNo ="";
            // The bound object is read fresh on every click rather than kept from construction.
            SOPOrderReturn = AmendForm.BoundObjects[1] as SOPOrderReturn;
            OrderNo = SOPOrderReturn.DocumentNo;

            // A null number prints nothing and shows no message; only an empty number gets the "No
            // Barcode" message.
            if (OrderNo != null)
            {
                if (OrderNo.Length > 0)
                {
                    CommonRoutines.V1BarcodePrint("Sales_Orders", OrderNo);
                }
                else
                {
                    CommonRoutines.DoMessage("No Barcode to print", true, true);
                }
            }
        }
        private void docDatePicker_DateChanged(object sender, EventArgs e)
        {
            // The order comes from the text box's first data binding, so the date is taken from
            // the order object rather than from the picker's own value.
            SOPOrder SopOrder = (SOPOrder)orderNoMaskedTextBox.DataBindings[0].DataSource;
            // Same dd/MM/yy format as the other forms' DocDate values.
            DocDateString = SopOrder.DocumentDate.ToString("dd/MM/yy");
        }
        private void orderNoMaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            SOPOrder SopOrder = (SOPOrder)orderNoMaskedTextBox.DataBindings[0].DataSource;
            OrderNostring = SopOrder.DocumentNo.ToString();
        }

        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // The order shown now is read again, as no change event fires when it kept the
            // text box's or date picker's earlier value.
            orderNoMaskedTextBox_TextChanged(sender, e);
            docDatePicker_DateChanged(sender, e);
            // Only the order number is set as a search field, alongside the date; no second field
            // is filled.
            CommonRoutines.QueryData QryData = new CommonRoutines.QueryData();
            QryData.Co_Code = Co_Code;
            QryData.ArchTable = "Sales_Orders";
            QryData.Fld1 = "Document_No";
            QryData.Srch1 = OrderNostring;
            QryData.DocDate = DocDateString;

            CommonRoutines.V1ImageDrillDown(QryData);
        }

  }
}
