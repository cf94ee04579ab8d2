/*
 * Extends the purchase ledger transaction enquiry form with an archive drill-down button and a
 * barcode print button, each added only when its ini switches are set. Clicks on the current grid
 * or on the historic list record which list is in use. Each path calls GetPILine to turn the
 * chosen row into a PITranData record. That record's type decides, through ButtonOn, whether the
 * buttons are enabled, and it supplies the URN, references and date for the drill-down query or
 * the printed barcode. Choosing a new supplier clears the stored lines and re-evaluates the
 * buttons from the selected tab.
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
    public class PLTransactionEnq
    {
        private AmendableForm PLTranForm;
        private AmendableControl buttonPanel;
        private Supplier supplier;
        private TransactionEnquiryCoordinator PLTranCoord;
        private PostedPurchaseAccountEntry PLGridLine;
        /// <summary>
        /// Current-grid row typed as a transaction enquiry view. When set, GetPILine copies it in
        /// preference to the historic line.
        /// </summary>
        private Sage.Accounting.PurchaseLedger.Views.TransactionEnquiryView PLGridLine2013;
        private Sage.Common.Controls.TabControl TabControl;

        private int index;
        private Sage.Common.Controls.Button V1ViewButton;
        private Sage.Common.Controls.Button V1BarcodeButton;
        private Sage.ObjectStore.Controls.Grid postedTransGrid;
        private Sage.ObjectStore.Controls.List HistoricTransList;
        /// <summary>
        /// Historic list row; GetPILine copies it only when no current-grid view line is set.
        /// </summary>
        private ArchivedPurchaseAccountEntry PLHistLine;

        private string Co_Code = CommonRoutines.FunctionalCoCode();
        private string Co_Name = CommonRoutines.FunctionalCompanyName();
        /// <summary>
        /// Which list was clicked last, "Current" or "Historic". The barcode button rebuilds its
        /// line from it. Before any click it is null, so GetPILine goes through its message branch
        /// and then falls back to the first current row.
        /// </summary>
        private string LineTranType;
        /// <summary>
        /// Tab stored by the last selection or view click. The view button reuses it when the tab
        /// control cannot be found.
        /// </summary>
        private Sage.Common.Controls.TabPage TabPage;

        public PLTransactionEnq(AmendableForm Form) //Constructor
        {
            this.PLTranForm = Form;
            // The form's first bound object is the enquiry coordinator, which supplies the
            // supplier shown.
            this.PLTranCoord = this.PLTranForm.BoundObjects[0] as TransactionEnquiryCoordinator;
            this.supplier = this.PLTranCoord.Supplier;

            //Add Transaction view drill down

            if(CommonRoutines.IniFileexists())
            {
                // Both buttons sit under this archive switch. With it off, no button, grid handler
                // or selection handler is set up.
                if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) =="Y") 
                { 
                    // A failure while registering handlers is shown as a message, and the
                    // constructor still goes on to add the buttons.
                    try
                    {
                        this.postedTransGrid = this.PLTranForm.FindControlByName("postedTransGrid").UnderlyingControl as Sage.ObjectStore.Controls.Grid;
                        this.postedTransGrid.Click += new EventHandler(postedTransGrid_Click); //Register the event handler

                        // Choosing another supplier resets the stored lines; see the handler
                        // below.
                        this.PLTranForm.NewBusinessObjectSelected += new Sage.Common.UI.NewBusinessObjectSelectedHandler(this.PLTranForm_NewBusinessObjectSelected);

                        // A missing historic list only shows a message, and its click handler is
                        // then never registered.
                        if (this.PLTranForm.FindControlByName("historicalTransList") == null)
                        {
                            CommonRoutines.DoMessage("Null HistoricTransList list", true, false);
                        }
                        else
                        {
                            this.HistoricTransList = this.PLTranForm.FindControlByName("historicalTransList").UnderlyingControl as Sage.ObjectStore.Controls.List;
                            this.HistoricTransList.Click += new EventHandler(HistoricTransGrid_Click); //Register the event handler

                        }
                    }
                    catch (Exception ex)
                    {
                        CommonRoutines.DoMessage("Failed to trap Supplier transaction select 1:" + ex.Message, true, true);
                    }

                    if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
                    { 
                        if (CommonRoutines.GetIniValue("DrillDownFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                        {
                            //Add Image Link View Button

                            try
                            {

                                this.buttonPanel = this.PLTranForm.FindControlByName("buttonPanel");
                                // Add returns the new control's position, which is used to reach
                                // the underlying button.
                                this.index = this.buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1ViewButton");
                                this.V1ViewButton = this.buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                                this.V1ViewButton.Text = CommonRoutines.GetIniValue("DrillDownFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                                this.V1ViewButton.Click += new EventHandler(V1ViewButton_Click);

                                // When the grid already has rows, the focused one is stored so a
                                // line exists before the first click.
                                if (this.postedTransGrid.Items.Count > 0)
                                    this.PLGridLine2013 = this.postedTransGrid.FocusedItem.DataSource as Sage.Accounting.PurchaseLedger.Views.TransactionEnquiryView;

                                // The button starts disabled until a line click or a supplier
                                // selection turns it on.
                                this.V1ViewButton.Enabled = false;
                            }
                            catch (Exception ex)
                            {
                                CommonRoutines.DoMessage("Failed to add button 1 " + ex.Message, true, true);
                            }
                        }
                        // The barcode button needs its own barcoding switches in addition to the
                        // archive switch checked above.
                        if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y") 
                        { 
                            if (CommonRoutines.GetIniValue("BarcodeFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                            {
                                //Add Barcodebutton
                                this.buttonPanel = this.PLTranForm.FindControlByName("buttonPanel");
                                this.index = this.buttonPanel.Controls.Add("Sage.Common.Controls.Button", "V1BarcodeButton");
                                this.V1BarcodeButton = this.buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
                                this.V1BarcodeButton.Text = CommonRoutines.GetIniValue("BarcodeFormButtons", "ButtonText", CommonRoutines.GetIniPath());
                                this.V1BarcodeButton.Click += new EventHandler(V1BarcodeButton_Click);
                                // When the drill-down button was also added, this attaches
                                // postedTransGrid_Click a second time, so it runs twice per grid
                                // click and sets the same state both times.
                                this.postedTransGrid = this.PLTranForm.FindControlByName("postedTransGrid").UnderlyingControl as Sage.ObjectStore.Controls.Grid;
                                this.postedTransGrid.Click += new EventHandler(postedTransGrid_Click); //Register the event handler
                                // Like the view button, it starts disabled until a line is chosen.
                                this.V1BarcodeButton.Enabled = false;
                            }
                        }
                    
                    }
                }
            }
        }

        /* 
         * Get the Purchase invoice details from the grid when we click on the grid
        */
        private void postedTransGrid_Click(object sender, EventArgs e)
        {
            // A current-grid click clears the historic line and marks the current list as in use.
            // GetPILine then reads the focused grid row, or the first row when none is focused.
            CommonRoutines.PITranData PLTranLine = new CommonRoutines.PITranData();

            this.PLGridLine = this.postedTransGrid.FocusedItem?.DataSource as PostedPurchaseAccountEntry;
            this.PLGridLine2013 = this.postedTransGrid.FocusedItem?.DataSource as Sage.Accounting.PurchaseLedger.Views.TransactionEnquiryView;
            this.PLHistLine = null;
            this.LineTranType = "Current";
            PLTranLine = GetPILine(this.LineTranType);
            
            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("BarcodeFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                {
                    // Only invoices and credit notes can turn the button on, and then ButtonOn for
                    // this line and the "Barcode" kind sets its state. Any other line type
                    // disables it.
                    if (PLTranLine.line_Type == "Invoice" || PLTranLine.line_Type == "Credit Note")
                    {
                        this.V1BarcodeButton.Enabled = CommonRoutines.ButtonOn(Co_Code, PLTranLine, "Barcode");
                    }
                    else
                    {
                        this.V1BarcodeButton.Enabled = false;
                    }
                }
            }
            // The drill-down button follows the same rule using the "DrillDown" kind.
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("DrillDownFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (PLTranLine.line_Type == "Invoice" || PLTranLine.line_Type == "Credit Note")
                        this.V1ViewButton.Enabled = CommonRoutines.ButtonOn(Co_Code, PLTranLine, "DrillDown");
                    else
                        this.V1ViewButton.Enabled = false;
                }
            }

        }

        /*
         *Get the Purchase Invoice Details from the historical grid where we click in the grid
         */
        private void HistoricTransGrid_Click(object sender, EventArgs e)
        {


            // A historic click clears the current-grid lines so GetPILine copies the historic row.
            // An empty or unfocused historic list yields a record whose type matches neither test,
            // which disables both buttons.
            this.PLHistLine = this.HistoricTransList.FocusedItem?.DataSource as ArchivedPurchaseAccountEntry;
            this.PLGridLine = null; 
            this.PLGridLine2013 = null;

            CommonRoutines.PITranData PLTranLine = new CommonRoutines.PITranData();

            this.LineTranType = "Historic";

            PLTranLine = this.GetPILine(this.LineTranType);

            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("BarcodeFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (PLTranLine.line_Type == "Invoice" || PLTranLine.line_Type == "Credit Note")
                        this.V1BarcodeButton.Enabled = CommonRoutines.ButtonOn(Co_Code, PLTranLine, "Barcode");
                    else
                        this.V1BarcodeButton.Enabled = false;
                }
            }
            if (CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("DrillDownFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                {
                    if (PLTranLine.line_Type == "Invoice" || PLTranLine.line_Type == "Credit Note")
                        this.V1ViewButton.Enabled = CommonRoutines.ButtonOn(Co_Code, PLTranLine, "DrillDown");
                    else
                        this.V1ViewButton.Enabled = false;
                }
            }
        }

        /* Intercept when a new line selected and
         * grey out the View button if it is not there (Credit Note/On Account etc)
         */
        private void PLTranForm_NewBusinessObjectSelected(Sage.Common.UI.NewBusinessObjectSelectedEventArgs e)
        {
            // Runs when another supplier is chosen. The coordinator is re-read from the event, and
            // every stored line is cleared before the buttons are re-evaluated.
            CommonRoutines.PITranData PLTranLine = new CommonRoutines.PITranData();
            this.PLTranCoord = e.BusinessObject as TransactionEnquiryCoordinator;
            this.supplier = this.PLTranCoord.Supplier;
            this.PLHistLine = null;
            this.PLGridLine = null;
            this.PLGridLine2013 = null;

            if(CommonRoutines.GetIniValue("General", "DbArchiveInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("DrillDownFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y"){
                    // A missing supplier is reported, but evaluation carries on.
                    if (this.supplier == null) {
                        CommonRoutines.DoMessage("Supplier is null", true, true);
                    }
                
                    try {
                        this.TabControl = this.PLTranForm.FindControlByName("transactionTabControl").UnderlyingControl as Sage.Common.Controls.TabControl;
                        this.TabPage = this.TabControl.SelectedTab as Sage.Common.Controls.TabPage;
                        // The selected tab's caption is passed as the list type, so only tabs
                        // captioned exactly "Current" or "Historic" pick a list. Any other caption
                        // goes through GetPILine's message branch and falls back to the first
                        // current row.
                        PLTranLine = GetPILine(this.TabPage.Text);
                        // Unlike the click handlers, the drill-down state here comes straight from
                        // ButtonOn, with no invoice or credit note test.
                        this.V1ViewButton.Enabled = CommonRoutines.ButtonOn(this.Co_Code, PLTranLine, "DrillDown");
                        if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y") 
                        { 
                            if (CommonRoutines.GetIniValue("BarcodeFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                            {
                                if (PLTranLine.line_Type == "Invoice" || PLTranLine.line_Type == "Credit Note")
                                {
                                    // This enable is replaced below, where ButtonOn sets the
                                    // barcode button for every line type.
                                    this.V1BarcodeButton.Enabled = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex) 
                    {
                        CommonRoutines.DoMessage("Failed to set first record: " + ex.Message, true, true);
                    }
                }
            }
            // This block runs after the try, so PLTranLine is still the empty record when the try
            // failed early.
            if (CommonRoutines.GetIniValue("General", "BarcodingInstalled", CommonRoutines.GetIniPath()) == "Y") 
            { 
                if (CommonRoutines.GetIniValue("BarcodeFormButtons", "PLTransactionEnq", CommonRoutines.GetIniPath()) == "Y")
                {
                    this.V1BarcodeButton.Enabled = CommonRoutines.ButtonOn(Co_Code, PLTranLine, "Barcode");
                }
            }
        }

        /* Drill down to view the Purchase Invoice using ImageLink
         */
        private void V1ViewButton_Click(object sender, EventArgs e)
        {
            
            // Reads three archive settings: the table, the archive field searched, and which
            // transaction value fills it. Blank field settings default to URN.
            string PI_Table = CommonRoutines.GetIniValue("DbArchive", "Purchase_Invoices_Table", CommonRoutines.GetIniPath());
            string ArchiveTag = CommonRoutines.GetIniValue("DbArchive", "Archive_Tag", CommonRoutines.GetIniPath());
            string SageField = CommonRoutines.GetIniValue("DbArchive", "Sage_Field", CommonRoutines.GetIniPath());

            CommonRoutines.QueryData Q = new CommonRoutines.QueryData();
            CommonRoutines.PITranData PLTranLine = new CommonRoutines.PITranData();

            if (ArchiveTag.Length == 0) ArchiveTag = "URN";
            if (SageField.Length == 0) SageField = "URN";

            // When the tab control cannot be found, the tab stored by an earlier selection
            // supplies the list type. Otherwise the selected tab is read and stored for later use.
            if (PLTranForm.FindControlByName("transactionTabControl") == null)
            {
                PLTranLine = GetPILine(this.TabPage.Text);
            }
            else
            {
                this.TabControl = this.PLTranForm.FindControlByName("transactionTabControl").UnderlyingControl as Sage.Common.Controls.TabControl;
                this.TabPage = this.TabControl.SelectedTab as Sage.Common.Controls.TabPage;
                PLTranLine = GetPILine(this.TabPage.Text);
            }
            if (PLTranLine != null)
            {
                Q.Fld1 = ArchiveTag;
                // Chooses which transaction value is searched for in the archive field; any other
                // setting shows a message and searches nothing.
                switch (SageField)
                {
                    case "URN":
                        Q.Srch1 = PLTranLine.URN;
                        break;
                    case "Reference":
                        Q.Srch1 = PLTranLine.Reference;
                        break;
                    case "SecondReference":
                        Q.Srch1 = PLTranLine.SecondReference;
                        break;
                    default:
                        CommonRoutines.DoMessage("Sage field not set in the ini file.", true, true);
                        return;
                }
                // DocDate is the line's instrument date, already formatted by GetPILine as
                // day/month/two-digit-year text.
                Q.Co_Name = Co_Name;
                Q.ArchTable = PI_Table;
                Q.Co_Code = Co_Code;
                Q.DocDate = PLTranLine.DocDate;
                CommonRoutines.V1ImageDrillDown(Q);
            }
        }

        private void V1BarcodeButton_Click(object sender, EventArgs e)
        {
            // Starts as a single space, but every case below either overwrites it or returns.
            string Barcode = " ";
            CommonRoutines.PITranData PLTranLine = new CommonRoutines.PITranData();
             
            string SageField = CommonRoutines.GetIniValue("DbArchive", "Sage_Field", CommonRoutines.GetIniPath());

            // The line is rebuilt from the list last clicked, not from the selected tab as the
            // view button does.
            PLTranLine = this.GetPILine(this.LineTranType);

            if (SageField.Length == 0) SageField = "URN";

            // Uses the same Sage_Field choice as the view button. For example, "Reference" prints
            // the line's instrument number.
            switch (SageField)
            {
                case "URN":
                    Barcode = PLTranLine.URN;
                    break;
                case "Reference":
                    Barcode = PLTranLine.Reference;
                    break;
                case "SecondReference":
                    Barcode = PLTranLine.SecondReference;
                    break;
                default:
                    CommonRoutines.DoMessage("Sage Field not set in the ini file. Barcode data undefined", true, true);
                    return;
            }

            // A null value is skipped without a message; an empty string shows one.
            if (Barcode != null)
            {
                if (Barcode.Length > 0)
                {
                    CommonRoutines.V1BarcodePrint("Purchase_Invoices", Barcode);
                }
                else
                {
                    CommonRoutines.DoMessage("No Barcode to print", true, true);
                }
            }
        }
        /// <summary>
        /// Builds a PITranData record from the row chosen by LineTranType. As a side effect, the
        /// found row is stored in the line fields, where later handler calls see it.
        /// </summary>
        private CommonRoutines.PITranData GetPILine(string LineTranType)
        {

            CommonRoutines.PITranData PLTranLine = new CommonRoutines.PITranData();

            if (LineTranType == "Current")
            {
                this.PLHistLine = null;
                // The focused row is read only when the grid has rows. A grid with rows but no
                // focus sets both lines to null.
                if (this.postedTransGrid.Items.Count != 0)
                {
                    this.PLGridLine2013 = this.postedTransGrid.FocusedItem?.DataSource as Sage.Accounting.PurchaseLedger.Views.TransactionEnquiryView;
                    this.PLGridLine = this.postedTransGrid.FocusedItem?.DataSource as PostedPurchaseAccountEntry;

                }
            }
            else if (LineTranType == "Historic")
            {
                // A line from the current grid is not the historic line asked for.
                this.PLGridLine2013 = null;
                this.PLGridLine = null;
                // An empty historic list leaves PLHistLine as it was; the click handler has
                // already set it from the focused row.
                if (this.HistoricTransList.Items.Count != 0)
                {
                    this.PLHistLine = this.HistoricTransList.FocusedItem?.DataSource as ArchivedPurchaseAccountEntry;
                }
            }
            else System.Windows.Forms.MessageBox.Show("LineTranType is not Historic, but not Current");
            // If neither grid gave a line, the first current row is used, so the buttons follow
            // the top line when nothing has focus; an empty historic list gives no line.
            if (this.PLGridLine2013 == null && this.PLHistLine == null && LineTranType != "Historic")
            {
                if (this.postedTransGrid.Items.Count > 0)
                {
                    this.PLGridLine2013 = this.postedTransGrid.Items[0].DataSource as Sage.Accounting.PurchaseLedger.Views.TransactionEnquiryView;
                }
            }
            // The current-grid line is copied into the result, else the historic one.
            if (this.PLGridLine2013 != null)
            {
                // EntryTypeString is the value the callers compare with "Invoice" and "Credit
                // Note".
                PLTranLine.line_Type = this.PLGridLine2013.EntryTypeString; 
                // Dates become day/month/two-digit-year text, the form the archive query takes as
                // DocDate.
                PLTranLine.DocDate = this.PLGridLine2013.InstrumentDate.ToString("dd/MM/yy");
                PLTranLine.URN = this.PLGridLine2013.URN.ToString();
                // Reference takes the instrument number and SecondReference the second reference
                // number, matching the Sage_Field settings of the same names.
                PLTranLine.Reference = this.PLGridLine2013.InstrumentNo;
                PLTranLine.SecondReference = this.PLGridLine2013.SecondReferenceNo;
            }
            else if (this.PLHistLine != null)
            {
                PLTranLine.line_Type = this.PLHistLine.EntryTypeString;
                PLTranLine.DocDate = this.PLHistLine.InstrumentDate.ToString("dd/MM/yy");
                PLTranLine.URN = this.PLHistLine.URN.ToString();
                PLTranLine.Reference = this.PLHistLine.InstrumentNo;
                PLTranLine.SecondReference = this.PLHistLine.SecondReferenceNo;
            }
            // If neither line is set, the record comes back with none of its fields assigned here.
            return PLTranLine;

        }
    }
}
