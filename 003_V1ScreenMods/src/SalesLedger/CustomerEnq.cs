/*
 * Adds a drill-down button to the customer enquiry form that opens archived images for the
 * selected customer. The constructor adds the button only when the ini file exists and both the
 * DbArchiveInstalled and CustomerEnqMisc flags equal "Y". The button is enabled whenever the form
 * selects a new business object. A click takes the form's first bound object as a Customer and
 * passes V1ImageDrillDown a query on the archive table named in the ini, matching the customer's
 * source reference in the Customer_Code field.
 */
namespace V1ScreenMods.SalesLedger
{
    using System;
    using System.Windows.Forms;
    using Sage.Accounting;
    using Sage.Accounting.SalesLedger;
    using Sage.Accounting.SalesLedger.Messaging;
    using Sage.Accounting.SystemManager;
    using Sage.Common.Amendability;
    using Sage.Common.Controls;
    using Sage.Common.Collections.Generic;
    using Sage.Common.Data;
    using Sage.Common.Messaging;
    using Sage.Common.UI;
    using Sage.Common.Syntax;
    using Sage.ObjectStore;
    using Sage.ObjectStore.Controls;
    using V1ScreenMods.Common;

    public class CustomerEnq
    {
        private string Co_Code;
        private Customer Customer;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index;
        private AmendableForm CustomerEnqForm;

        public CustomerEnq(AmendableForm Form)
        {
            CustomerEnqForm = Form;
            Co_Code = CommonRoutines.FunctionalCoCode();
            // The file is checked first, so no flag is read when it is absent and the form opens
            // unchanged.
            if (CommonRoutines.IniFileexists())
            {
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (CommonRoutines.GetIniValue("DrillDownFormButtons", "CustomerEnqMisc", CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            // The selection handler is attached before the button is created, so
                            // if a later step throws it stays attached while V1ViewButton is still
                            // unset.
                            CustomerEnqForm.NewBusinessObjectSelected += new NewBusinessObjectSelectedHandler(CustomerEnqForm_NewBusinessObjectSelected);

                            buttonPanel = CustomerEnqForm.FindControlByName("buttonPanel");
                            // Add returns the new control's index, and that index is how the code
                            // reaches the button it just added.
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "MiscButtonText", CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        }
                        catch (Exception ex)
                        {
                            // Any failure in this block is shown as a message, and the form
                            // carries on without the button.
                            CommonRoutines.DoMessage("Failed to add drilldown button." + ex.Message, true, true);
                        }

                    }
                }
            }
        }

        private void CustomerEnqForm_NewBusinessObjectSelected(NewBusinessObjectSelectedEventArgs e)
        {
            V1ViewButton.Enabled = true;
        }

        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // The table name is read on each click, so an ini change applies without reopening the
            // form.
            string V1ArchTable = CommonRoutines.GetIniValue("DbArchive", "Misc_Customer_Table", CommonRoutines.GetIniPath());
            Customer = CustomerEnqForm.BoundObjects[0] as Sage.Accounting.SalesLedger.Customer;
            string V1SourceRef = Customer.SourceReference;
            CommonRoutines.QueryData Qry = new CommonRoutines.QueryData
            {
                ArchTable = V1ArchTable,
                Co_Code = Co_Code,
                Fld1 = "Customer_Code",
                Srch1 = V1SourceRef.ToString()
            };
            CommonRoutines.V1ImageDrillDown(Qry);
        }
    }
}
