/*
 * Adds a button to the form's button panel that hands a goods received note query to
 * V1ImageDrillDown. Setup runs only when the ini file exists and both the DbArchiveInstalled and
 * AmendGRN values are "Y". The button starts disabled, and a click on the grid enables it.
 * Pressing it reads the grid's focused line and fills a QueryData with the note number and date.
 */
using System;
using Sage.Common.Amendability;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.Accounting.POP;
using System.Data.Odbc;
using V1ScreenMods;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore;

namespace V1ScreenMods.POP
{
    public class AmendGoodsReceived
    {
        private Sage.Common.Amendability.AmendableForm AmendGRNForm;
        private Sage.ObjectStore.Controls.Grid GRNGrid;
        private Sage.Common.Amendability.AmendableControl buttonPanel;
        private Sage.Common.Controls.Button V1ViewButton;
        private POPAmendReceiptReturnItem GRNGridLine;
        private int index = 0;
        /// <summary>
        /// Field initializers run when the instance is created, so the company code is read once
        /// and reused for every press.
        /// </summary>
        private string Co_Code = V1ScreenMods.Common.CommonRoutines.FunctionalCoCode();
        


        public AmendGoodsReceived(AmendableForm Form)
        {
            AmendGRNForm = Form;
            if (V1ScreenMods.Common.CommonRoutines.IniFileexists())
            {
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "DbArchiveInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    if (V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "AmendGRN", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                    {
                        // Grid lookup and button creation sit in separate try blocks. A failure in
                        // one does not stop the other, and each failure is reported through
                        // DoMessage.
                        try
                        {
                            GRNGrid = AmendGRNForm.FindControlByName("grid").UnderlyingControl as Sage.ObjectStore.Controls.Grid;
                            GRNGrid.Click += new EventHandler(GRNGrid_Click);
                        }
                        catch (Exception)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to find the grid", true, true);
                        }

                        try
                        {
                            buttonPanel = AmendGRNForm.FindControlByName("buttonPanel");
                            // Add returns the new control's position in the panel's collection,
                            // and the next line uses it to fetch the created button.
                            index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                            V1ViewButton = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                            V1ViewButton.Text = V1ScreenMods.Common.CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", V1ScreenMods.Common.CommonRoutines.GetIniPath());
                            V1ViewButton.Click += new EventHandler(V1ViewButton_Click);
                            // Stays disabled until the first grid click. The press handler still
                            // checks for a focused line, because a click does not have to land on
                            // a row.
                            V1ViewButton.Enabled = false;
                        }
                        catch (Exception e)
                        {
                            V1ScreenMods.Common.CommonRoutines.DoMessage("Failed to add button to GRN amend form" + e.Message, true, true);
                        }
                    }
                }
            }
        }
        private void GRNGrid_Click(Object sender, System.EventArgs e)
        {
           // The grid has been clicked so should be selecting a line.
           V1ViewButton.Enabled = true;
        }
        private void V1ViewButton_Click(Object sender, System.EventArgs e)
        {
            // The null-conditional gives null when no row has focus. The as-cast gives null for a
            // row of another type. Both cases end in the message below.
            GRNGridLine = GRNGrid.FocusedItem?.DataSource as Sage.Accounting.POP.POPAmendReceiptReturnItem;
            if (GRNGridLine == null)
            {
                V1ScreenMods.Common.CommonRoutines.DoMessage("No goods received note selected", true, true);
                return;
            }
            V1ScreenMods.Common.CommonRoutines.QueryData Q = new V1ScreenMods.Common.CommonRoutines.QueryData();
            Q.ArchTable = "GOODS_RECEIVED_NOTES";
            Q.Co_Code = Co_Code;
            Q.Fld1 = "GRN_NO";
            Q.Srch1 = GRNGridLine.GRNDocumentNo;
            // The date is sent as two-digit day, month and year separated by slashes, in that
            // order.
            Q.DocDate = GRNGridLine.DocumentDate.ToString("dd/MM/yy");
            V1ScreenMods.Common.CommonRoutines.V1ImageDrillDown(Q);
        }
    }
}
