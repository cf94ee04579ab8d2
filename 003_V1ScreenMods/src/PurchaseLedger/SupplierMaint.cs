/*
 * Gives the supplier maintenance form a miscellaneous-documents drill-down button, gated on the
 * archive switch and the SupplierMaintMisc switch in the ini file. Selecting a supplier enables
 * the button. A click searches the miscellaneous supplier table's SUPPLIER_CODE field for the
 * bound supplier's SourceReference through the shared drill-down routine.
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
    public class SupplierMaint
    {
        private AmendableForm SupplierMaintForm;
        private AmendableControl buttonPanel;
        private Supplier Supplier;

        private Sage.Common.Controls.Button V1ViewButton;

        private int index;

        /// <summary>
        /// Company code fixed when the instance is built and sent with each query.
        /// </summary>
        private string Co_Code = CommonRoutines.FunctionalCoCode();

        public SupplierMaint(AmendableForm Form) //Constructor
        {

            this.SupplierMaintForm = Form;
            // Without the ini file or either switch, no button or selection handler is added, so
            // the handlers below never run.
            if(CommonRoutines.IniFileexists())
            {
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
                { 
                    if (CommonRoutines.GetIniValue("DrillDownFormButtons", "SupplierMaintMisc", CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            // The selection handler is registered first, so it can fire as soon as
                            // a supplier loads.
                            this.SupplierMaintForm.NewBusinessObjectSelected += new Sage.Common.UI.NewBusinessObjectSelectedHandler(this.SupplierMaintForm_NewBusinessObjectSelected);

                            this.buttonPanel = this.SupplierMaintForm.FindControlByName("buttonPanel");
                            this.index = this.buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            this.V1ViewButton = this.buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            this.V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "MiscButtonText", CommonRoutines.GetIniPath());
                            this.V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                            // Disabled until a supplier is selected, so a click always has a bound
                            // supplier to read.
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

        private void SupplierMaintForm_NewBusinessObjectSelected(Sage.Common.UI.NewBusinessObjectSelectedEventArgs e)
        {
            // Any selection enables the button, and it stays enabled from then on.
            this.V1ViewButton.Enabled = true;
        }
        
        private void V1ViewButton_Click(object sender, EventArgs e)
        {

            // Uses the same Misc_Supplier_Table setting as the supplier enquiry form, so both
            // forms search one table.
            string SMaintTable = CommonRoutines.GetIniValue("DbArchive", "Misc_Supplier_Table", CommonRoutines.GetIniPath());


            // The supplier is taken from the form's first bound object at click time, not from the
            // selection event.
            this.Supplier = this.SupplierMaintForm.BoundObjects[0] as Supplier;
            string glen = this.Supplier.SourceReference;

            CommonRoutines.QueryData Q = new CommonRoutines.QueryData();

            Q.ArchTable = SMaintTable;
            Q.Co_Code = Co_Code;
            Q.Fld1 = "SUPPLIER_CODE";
            // The search value is the supplier's SourceReference text, and no date is set in this
            // query.
            Q.Srch1 = glen.ToString();

            CommonRoutines.V1ImageDrillDown(Q);
        }
    }
}
