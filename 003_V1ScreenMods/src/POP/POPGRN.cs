/*
 * Sends the adjustment GRN number to V1BarcodePrint under "GRNs" whenever the form's saveButton is
 * clicked. The handler is attached only when the BarcodingInstalled and GRN ini values both read
 * "Y". On each click it reads the number from the first bound object, which must be a
 * POPReceiptReturnAdjustment.
 */
using System;
using System.Windows.Forms;
using System.Data.Odbc;
using Sage.Common;
using Sage.Common.Controls;
using Sage.Common.UI;
using Sage.Common.Amendability;
using Sage.Accounting.POP;
using System.Collections;

namespace V1ScreenMods.POP
{
    public class POPGRN
    {
        private AmendableControl GRNcmdSave;
        private AmendableForm GRNForm;
        private POPReceiptReturnAdjustment ReceiptAdjustment;


        public POPGRN(AmendableForm Form)
        {

            GRNForm = Form;

            if (V1ScreenMods.Common.CommonRoutines.GetIniValue("General", "BarcodingInstalled", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                if (V1ScreenMods.Common.CommonRoutines.GetIniValue("BarcodeonSave", "GRN", V1ScreenMods.Common.CommonRoutines.GetIniPath()) == "Y")
                {
                    GRNcmdSave = GRNForm.FindControlByName("saveButton");
                    GRNcmdSave.Click += new System.EventHandler(GRNcmdSave_Click);
                }
        }
        private void GRNcmdSave_Click(Object sender, System.EventArgs e)
        {
            ReceiptAdjustment = GRNForm.BoundObjects[0] as POPReceiptReturnAdjustment;
            string GrnNO = ReceiptAdjustment.AdjustmentGRNNo;
            V1ScreenMods.Common.CommonRoutines.V1BarcodePrint("GRNs", GrnNO);
        }
    }
}
