/*
 * Adds a button to the form's button panel that sends a query for the chosen purchase order to
 * V1ImageDrillDown. It is added when the ini file exists and the DbArchiveInstalled and
 * ViewPurchaseOrder values are "Y". On each press the handler reads the table name and finds the
 * tab control and the list by name. It takes the focused row, or else the first row. Depending on
 * the selected tab's caption, it reads that row as a POPOrderItemView or a
 * POPArchivedOrderItemView before sending its number and date.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Odbc;
using Sage.Common;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.Common.Amendability;
using Sage.Accounting.POP;
using Sage.Accounting.POP.Views;
using Sage.ObjectStore.Controls;

namespace V1ScreenMods.POP
{
    public class ViewPurchaseOrder
    {
        private AmendableForm ViewPOForm;
        private Sage.Common.Controls.Button V1ViewButton;
        private AmendableControl buttonPanel;
        private int index = 0;
        /// <summary>
        /// Found again on every press rather than at setup.
        /// </summary>
        private Sage.ObjectStore.Controls.List OrderList;
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();


        public ViewPurchaseOrder(AmendableForm Form)
        {
            ViewPOForm = Form;
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ViewPurchaseOrder", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        try
                        {
                            buttonPanel = ViewPOForm.FindControlByName("buttonPanel");
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                        }
                        catch (Exception e)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to add button to View Purchase Order" + e.Message, true, true);
                        }
                    }
                }
            }
        }
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            // Read on each press, before any tab or list lookup, so a blank setting stops the
            // handler early.
            string Arch_Table = V1ScreenMods.Common.CommonRoutines.GetIniValue("DbArchive", "Purchase_Orders_Table", V1ScreenMods.Common.CommonRoutines.GetIniPath());
            // A blank table name is reported, and nothing is searched.
            if (Arch_Table.Length == 0)
            {
                V1ScreenMods.Common.CommonRoutines.DoMessage("Ordedr Archive Table not specified in init file", true, true);
                return;
            }
            // We are in a a tabbed control
            // Get the current or archived order item view.. 
            Sage.Common.Controls.TabControl PurchaseOrders;
            Sage.Common.Controls.TabPage CurrentTab; 
            // Q is filled by whichever tab branch runs below and sent once at the end.
            V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
            PurchaseOrders = ViewPOForm.FindControlByName("tabControl").UnderlyingControl as Sage.Common.Controls.TabControl;
            // The selected tab's caption, compared below, decides which view type the rows are
            // cast to.
            CurrentTab = PurchaseOrders.SelectedTab as Sage.Common.Controls.TabPage;
            OrderList = ViewPOForm.FindControlByName("list").UnderlyingControl as Sage.ObjectStore.Controls.List;
            // An empty list ends the handler here, which also ensures Items[0] exists for the
            // fallbacks below.
            if (OrderList.Items.Count == 0)
            {
                V1ScreenMods.Common.CommonRoutines.DoMessage("No purchase order selected", true, true);
                return;
            }
            // Only the exact caption "Current Orders" takes this branch; any other tab is read as
            // archived.
            if (CurrentTab.Text == "Current Orders")
            {
                // Selected a focussed item
                // If there is no focussed item then it is the first one on the list
                POPOrderItemView PJM9;
                // With no focused row the first row is used.
                if (OrderList.FocusedItem == null)
                {
                    PJM9 = OrderList.Items[0].DataSource as POPOrderItemView;
                }
                else
                {
                    PJM9 = OrderList.FocusedItem.DataSource as POPOrderItemView;
                }
                // A row of another type makes the as-cast null, which is reported instead of
                // searched.
                if (PJM9 == null)
                {
                    V1ScreenMods.Common.CommonRoutines.DoMessage("No purchase order selected", true, true);
                    return;
                }
                Q.ArchTable = Arch_Table;
                Q.Co_Code = Co_Code;
                Q.Fld1 = "DOCUMENT_NO";
                Q.Srch1 = PJM9.DocumentNo;
                Q.DocDate = PJM9.DocumentDate.ToString("dd/MM/yy");
            }
            else
            {
                // Selected a focussed item
                // If there is no focussed item then it is the first one on the list
                POPArchivedOrderItemView PJM8;
                // Here a focused row with no data source also falls back to the first row.
                if (OrderList.FocusedItem == null || OrderList.FocusedItem.DataSource == null)
                {
                    PJM8 = OrderList.Items[0].DataSource as POPArchivedOrderItemView;
                }
                else
                {
                    PJM8 = OrderList.FocusedItem.DataSource as POPArchivedOrderItemView;
                }
                // Both branches fill the same table and DOCUMENT_NO column; only the view type
                // read from the row differs.
                Q.ArchTable = Arch_Table;
                Q.Co_Code = Co_Code;
                Q.Fld1 = "DOCUMENT_NO";
                Q.Srch1 = PJM8.DocumentNo;
                Q.DocDate = PJM8.DocumentDate.ToString("dd/MM/yy");
            }
            V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);

        }
    }
}
