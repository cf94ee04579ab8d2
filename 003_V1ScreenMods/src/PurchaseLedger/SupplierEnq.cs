/*
 * Adds a miscellaneous-documents drill-down button to the supplier enquiry form when the ini file
 * has the archive installed and this form's switch on. The button starts disabled and is enabled
 * once a supplier is selected. A click reads the form's bound supplier and searches the configured
 * supplier table's SUPPLIER_CODE field for the supplier's SourceReference.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using V1ScreenMods.Common;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Financials;
using SOP = Sage.MMS.SOP;
using CommonRoutines = V1ScreenMods.Common.CommonRoutines;


namespace V1ScreenMods.PurchaseLedger
{
    public class SupplierEnq
    {
        private AmendableForm SupplierEnqForm;
        private AmendableControl buttonPanel;
        /// <summary>
        /// Re-read from the form on each click, so it matches the supplier shown at that moment.
        /// </summary>
        private Supplier Supplier;

        private Sage.Common.Controls.Button V1ViewButton;

        private int index;

        private string Co_Code = CommonRoutines.FunctionalCoCode();

        public SupplierEnq(AmendableForm Form) //Constructor
        {

            this.SupplierEnqForm = Form;
            if(CommonRoutines.IniFileexists())
            {
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
                { 
                    if (CommonRoutines.GetIniValue("DrillDownFormButtons", "SupplierEnqMisc", CommonRoutines.GetIniPath()) == "Y")
                    {
                        // Any failure while registering the handler or adding the button is shown
                        // as a message and leaves the form without the button.
                        try
                        {
                            this.SupplierEnqForm.NewBusinessObjectSelected += new Sage.Common.UI.NewBusinessObjectSelectedHandler(this.SupplierEnqForm_NewBusinessObjectSelected);

                            this.buttonPanel = this.SupplierEnqForm.FindControlByName("buttonPanel");
                            this.index = this.buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            this.V1ViewButton = this.buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            // The caption comes from MiscButtonText, a separate setting from the
                            // transaction drill-down caption.
                            this.V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "MiscButtonText", CommonRoutines.GetIniPath());
                            this.V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                            this.V1ViewButton.Enabled = false;

                        }
                        catch (Exception ex)
                        {
                            CommonRoutines.DoMessage("Failed to add drilldown button." + ex.Message, true, true);
                        }

                    }
                }
            }
        }

        private void SupplierEnqForm_NewBusinessObjectSelected(Sage.Common.UI.NewBusinessObjectSelectedEventArgs e)
        {
            // Any selection enables the button, and nothing in this class disables it again
            // afterwards.
            this.V1ViewButton.Enabled = true;
        }
        
        private void V1ViewButton_Click(object sender, EventArgs e)
        {

            // The supplier documents table name is read from the ini file on every click, so a
            // changed setting takes effect without reopening the form.
            string SinTable = CommonRoutines.GetIniValue("DbArchive", "Misc_Supplier_Table", CommonRoutines.GetIniPath());

            this.Supplier = this.SupplierEnqForm.BoundObjects[0] as Supplier;
                // SourceReference supplies the value searched for.
                string glen = this.Supplier.SourceReference;

            CommonRoutines.QueryData Q = new CommonRoutines.QueryData();

            Q.ArchTable = SinTable;
            Q.Co_Code = Co_Code;
            Q.Fld1 = "SUPPLIER_CODE";
            // No document date is set in this query, unlike the transaction drill-downs.
            Q.Srch1 = glen.ToString();
            CommonRoutines.V1ImageDrillDown(Q);
        }
    }
}
