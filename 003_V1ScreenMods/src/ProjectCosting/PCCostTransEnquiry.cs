/*
 * Adds an archive drill-down button to the project costing transaction enquiry form, but only when
 * the ini file exists, the archive is installed and this form's button switch is on. Clicking the
 * result list stores the focused cost transaction. Clicking the button uses that stored line, or
 * the first list row if none is stored, and sends its URN and date to the shared image drill-down
 * routine. The lookup runs only for purchase invoice transactions; any other selection shows a
 * message.
 */
using System;
using System.Windows.Forms;
using V1ScreenMods.Common;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using Sage.Accounting.ProjectCosting;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Financials;
using SOP = Sage.MMS.SOP;
using CommonRoutines = V1ScreenMods.Common.CommonRoutines;
namespace V1ScreenMods.ProjectCosting
{
    public class PCCostTransEnquiry
    {
        private AmendableForm ProjForm;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index;
        private Sage.Common.Controls.List ProjTranList;
        /// <summary>
        /// Last line the user clicked in the result list. It stays set across button clicks until
        /// another list click replaces it, and it is null when the focused row is not a cost
        /// transaction view.
        /// </summary>
        private Sage.Accounting.ProjectCosting.PCCostTransactionView ProjTranLine;

        /// <summary>
        /// Company code read once when the instance is built and sent with every archive query.
        /// </summary>
        private string Co_Code = CommonRoutines.FunctionalCoCode();
        public PCCostTransEnquiry(AmendableForm Form)
        {
            this.ProjForm = Form;
            // All three ini checks must pass. Otherwise no button is added and neither click
            // handler is registered, so nothing below ever runs.
            if(CommonRoutines.IniFileexists())
            {
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
                { 
                    if (CommonRoutines.GetIniValue("DrillDownFormButtons", "ProjectCostingCost", CommonRoutines.GetIniPath()) == "Y")
                    { 
                        this.buttonPanel = this.ProjForm.FindControlByName("buttonPanel");
                        // Add returns the new control's position in the panel, which the next line
                        // uses to fetch the underlying button.
                        this.index = this.buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                        this.V1ViewButton = this.buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                        this.V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                        this.V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        this.ProjTranList = this.ProjForm.FindControlByName("transactionEnquiryResultList").UnderlyingControl as Sage.Common.Controls.List;
                        this.ProjTranList.Click += new EventHandler(this.ProjTranList_Click);
                    }
                }
            }
        }
        private void ProjTranList_Click(object sender, EventArgs e)
        {
            // The ?. leaves the line null when no row has focus. The as cast also gives null when
            // the row is of another type.
            this.ProjTranLine = this.ProjTranList.FocusedItem?.DataSource as Sage.Accounting.ProjectCosting.PCCostTransactionView;
        }
        private void V1ViewButton_Click(object sender, EventArgs e)
        {

            string PI_Table = CommonRoutines.GetIniValue("DbArchive", "Purchase_Invoices_Table", CommonRoutines.GetIniPath());
            if (this.ProjTranLine == null)
            {
                // With no clicked line, the first row stands in. An empty list, or a first row of
                // another type, leaves the line null and the user is prompted.
                if (this.ProjTranList.Items.Count > 0)
                    this.ProjTranLine = this.ProjTranList.Items[0].DataSource as Sage.Accounting.ProjectCosting.PCCostTransactionView;
                if (this.ProjTranLine == null)
                    CommonRoutines.DoMessage("Please select a Purchase Invoice line", true, true);
            }
            if (this.ProjTranLine != null)
            {
                // Only rows whose type text is exactly "Purchase Invoice" are looked up.
                if (this.ProjTranLine.TransactionType == "Purchase Invoice")
                {
                    CommonRoutines.QueryData Q = new CommonRoutines.QueryData();

                    Q.ArchTable = PI_Table;
                    Q.Co_Code = Co_Code;
                    // The archive is searched on its URN field for the transaction's URN as text.
                    Q.Fld1 = "URN";
                    Q.Srch1 = this.ProjTranLine.URN.ToString();
                    // The date is sent as day, month and two-digit year separated by slashes.
                    Q.DocDate = this.ProjTranLine.TransactionDate.ToString("dd/MM/yy");

                    CommonRoutines.V1ImageDrillDown(Q);
                }
                else
                {
                    CommonRoutines.DoMessage("Please Select a Purchase Invoice Transaction", true, true);

                }
            }

        }
    }
}
