/*
 * Adds a button to the company details form that reports whether the ini file exists, showing its
 * path either way. Only an explicit "N" for CoDetailsButton hides it; a missing or any other value
 * still adds the button.
 */
using System;
using System.Windows.Forms;

using Sage.Common.Messaging;
using Sage.Common.Plugin;
using Sage.Common.Amendability;
using Sage.Common.Controls;

using V1ScreenMods.Common; 

namespace V1ScreenMods.Tofindini
{
    public class CompanyDetails
    {
        AmendableForm CoForm;

        AmendableControl buttonPanel;
        Sage.Common.Controls.Button FindV1Button;

        public CompanyDetails(AmendableForm Form)
        {
            CoForm = Form;

            if (CommonRoutines.GetIniValue("General", "CoDetailsButton", CommonRoutines.GetIniPath()) == "N")
                return;

            buttonPanel = CoForm.FindControlByName("buttonPanel");
            int index = buttonPanel.Controls.Add("Sage.Common.Controls.Button", "FindV1Button");

            FindV1Button = buttonPanel.Controls[index].UnderlyingControl as Sage.Common.Controls.Button;
            // The caption is fixed text, not read from the ini file as on the other forms'
            // buttons.
            FindV1Button.Text = "V1Sage200ini.ini";
            FindV1Button.Click += new EventHandler(this.FindV1Button_Click);

            return;
        }

        private void FindV1Button_Click(object sender, EventArgs e)
        {


            // Checked on each click, so the message reflects the file as it is when the button is
            // pressed.
            if (CommonRoutines.IniFileexists())
                CommonRoutines.DoMessage("Ini file exists " + CommonRoutines.GetIniPath(), true, true);
            else
                CommonRoutines.DoMessage("JALVERIA Ini file " + CommonRoutines.GetIniPath() + " not found ", true, true);
        }


    }
}
