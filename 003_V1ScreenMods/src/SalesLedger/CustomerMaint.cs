/*
 * Adds a drill-down button to the customer maintenance form that opens archived images for the
 * customer shown. The button is added only when the ini file exists and both DbArchiveInstalled
 * and CustomerMaintMisc equal "Y", and it is enabled on each new business object selection. On a
 * click, the form's first bound Customer supplies its source reference as the Customer_Code search
 * value. That value goes into a query on the archive table named in the ini, which is handed to
 * V1ImageDrillDown.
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

    public class CustomerMaint
    {
        private string Co_Code;
        private Customer Customer;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index;
        private AmendableForm CustomerMaintForm;

        public CustomerMaint(AmendableForm Form)
        {
            CustomerMaintForm = Form;
            // Co_Code is fixed at construction and reused in every query sent from this form.
            Co_Code = CommonRoutines.FunctionalCoCode();
            if (CommonRoutines.IniFileexists())
            {
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (CommonRoutines.GetIniValue("DrillDownFormButtons", "CustomerMaintMisc", CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            // This handler is attached before the button exists, so if a later
                            // step throws it stays attached while V1ViewButton is unset.
                            CustomerMaintForm.NewBusinessObjectSelected += new NewBusinessObjectSelectedHandler(CustomerMaintForm_NewBusinessObjectSelected);

                            buttonPanel = CustomerMaintForm.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            // The as cast leaves V1ViewButton null if the new control is not a
                            // Button; the next line then throws, and the catch below handles it.
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "MiscButtonText", CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        }
                        catch (Exception ex)
                        {
                            // The error is reported as a message, and the form stays usable
                            // without the button.
                            CommonRoutines.DoMessage("Failed to add drilldown button." + ex.Message, true, true);
                        }

                    }
                }
            }
        }

        private void CustomerMaintForm_NewBusinessObjectSelected(NewBusinessObjectSelectedEventArgs e)
        {
            V1ViewButton.Enabled = true;
        }

        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            string V1ArchTable = CommonRoutines.GetIniValue("DbArchive", "Misc_Customer_Table", CommonRoutines.GetIniPath());
            // The bound object is read at click time, so the query uses whichever customer the
            // form holds then.
            Customer = CustomerMaintForm.BoundObjects[0] as Sage.Accounting.SalesLedger.Customer;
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
