/*
 * On the sales transaction enquiry form, tracks the selected customer and the clicked row of the
 * posted transactions grid, and can add a button that drills into archived sales invoice images.
 * Setup needs the ini file and DbArchiveInstalled equal to "Y"; the button also needs
 * SalesInvTransactionEnq equal to "Y". Customer and SalesTranGridLine are shared between the
 * handlers: selecting a customer clears the row and a grid click sets it. A button click runs
 * SITranSelected before querying the archive by invoice number and date.
 */
namespace V1ScreenMods.SalesLedger
{
    using System;
    using System.Windows.Forms;
    using System.Windows;
    using Sage.Accounting;
    using Sage.Accounting.SalesLedger;
    using Sage.Accounting.SalesLedger.Messaging;
    using Sage.Accounting.SystemManager;
    using Sage.Accounting.SalesLedger.Views;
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

    public class SalesTransactionEnq
    {
        private AmendableForm SalesInvForm;
        private TransactionEnquiryCoordinator SalesTranCoord;
        private Sage.ObjectStore.Controls.Grid PostedTransGrid;
        private TransactionEnquiryView SalesTranGridLine;
        private Customer Customer;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index;
        private string Co_Code;

        public SalesTransactionEnq(AmendableForm Form)
        {
            SalesInvForm = Form;
            Co_Code = CommonRoutines.FunctionalCoCode();

            if (CommonRoutines.IniFileexists())
            {
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y")
                {
                    // The grid hooks and the button are set up in separate try blocks, so a
                    // failure in one still lets the other be set up. If the hooks fail, the button
                    // is added but no row is ever recorded, and each click asks for a grid
                    // selection.
                    try
                    {
                        PostedTransGrid = SalesInvForm.FindControlByName("postedTransGrid").UnderlyingControl as Sage.ObjectStore.Controls.Grid;
                        PostedTransGrid.Click += new EventHandler(PostedTransGrid_Click);
                        SalesInvForm.NewBusinessObjectSelected += new NewBusinessObjectSelectedHandler(SalesInvForm_NewBusinessObjectSelected);
                    }
                    catch (Exception ex)
                    {
                        CommonRoutines.DoMessage("Failed to trap Customer transaction select" + ex.Message, true, true);
                    }
                    if (CommonRoutines.GetIniValue("DrillDownFormButtons", "SalesInvTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            buttonPanel = SalesInvForm.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        }
                        catch (Exception ex)
                        {
                            CommonRoutines.DoMessage("Failed to add drilldown button." + ex.Message, true, true);
                        }
                    }
                }
            }
        }
        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            // This is read before validation, so it is read even when no query follows.
            string V1ArchTable = CommonRoutines.GetIniValue("DbArchive", "Sales_Invoices_Table", CommonRoutines.GetIniPath());
            if (SITranSelected())
            {
                CommonRoutines.QueryData Qry = new CommonRoutines.QueryData
                {
                    ArchTable = V1ArchTable,
                    Co_Code = Co_Code,
                    Fld1 = "INVOICE_NO",
                    Srch1 = SalesTranGridLine.InstrumentNo,
                    DocDate = SalesTranGridLine.InstrumentDate.ToString("dd/MM/yy")
                };
                CommonRoutines.V1ImageDrillDown(Qry);
            }
        }

        private void SalesInvForm_NewBusinessObjectSelected(NewBusinessObjectSelectedEventArgs e)
        {
            // The as cast gives null if the selected object is not a transaction enquiry
            // coordinator, and reading its Customer then throws.
            SalesTranCoord = e.BusinessObject as Sage.Accounting.SalesLedger.TransactionEnquiryCoordinator;
            Customer = SalesTranCoord.Customer;
            // The row remembered was the previous customer's.
            SalesTranGridLine = null;
            // A null customer is only reported; the fields are already updated, so the button
            // later refuses with its own message.
            if (Customer == null)
                CommonRoutines.DoMessage("Customer is null", true, true);
        }

        /// <summary>
        /// Records the clicked row; clicking outside a row leaves no row selected.
        /// </summary>
        private void PostedTransGrid_Click(object sender, EventArgs e)
        {
            // A row whose DataSource is not a TransactionEnquiryView is also recorded as no row.
            SalesTranGridLine = PostedTransGrid.FocusedItem?.DataSource as TransactionEnquiryView;
        }
        /// <summary>
        /// Checks, in order, that a customer is set, that a row is recorded, and that the row's
        /// EntryTypeString is exactly "Invoice" or "Credit Note". Each failure throws an
        /// ApplicationException carrying the user message, which the catch below shows before
        /// returning false.
        /// </summary>
        private bool SITranSelected()
        {
            try
            {
                if (Customer == null)
                    throw new ApplicationException("Please Select a customer");
                if (SalesTranGridLine == null)
                {
                    throw new ApplicationException("Please select an Invoice or Credit Note in the Grid");
                }
                else if (SalesTranGridLine.EntryTypeString != "Invoice")
                    if (SalesTranGridLine.EntryTypeString != "Credit Note")
                        throw new ApplicationException("Not an Invoice or Credit Note. Please select an invoice or credit note");

                return true;
            }
            catch (Exception ex)
            {
                // Any other exception raised during the checks takes this same path.
                CommonRoutines.DoMessage(ex.Message, true, true);
                return false;
            }
        }
    }
}
