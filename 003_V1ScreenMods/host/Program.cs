using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sage.Common.Amendability;

namespace ScreenHost
{
    /// <summary>
    /// Does the accounting host's part for one screen amendment: builds the named screen with the
    /// controls and bound objects the amendment looks for, creates the amendment on it, shows it and
    /// raises the host's events. Usage: ScreenHost SCREEN [STEP...]. Without steps the screen stays
    /// open until closed; with steps it runs them, prints what happens and exits. Steps:
    ///   row LIST N     click row N (from 0) of a list or grid
    ///   click BUTTON   click a button (the amendments add V1ViewButton, V1BarcodeButton, FindV1Button)
    ///   save           click the save button: the screen saves, then raises EndSave
    ///   tab TABS N     choose tab page N (from 0)
    ///   select         choose the screen's record again (NewBusinessObjectSelected)
    ///   shot FILE.png  save a picture of the screen
    /// In step mode each message box is printed ("message: ...") and closed, and a picture of it is
    /// saved beside the shot file (the first, until the next is taken) when there is one.
    /// </summary>
    public static class Program
    {
        static Screen screen;
        static string lastShot;
        static int boxes;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !Screens.Table.ContainsKey(args[0]))
            {
                Console.WriteLine("Usage: ScreenHost SCREEN [STEP...]\nScreens: " + string.Join(" ", Screens.Table.Keys));
                return 1;
            }
            new Sage.Accounting.Application().Connect();
            new Sage.Accounting.Application().ActiveCompany = new Sage.Accounting.Application().Companies[0];

            screen = new Screen(args[0]);
            var steps = new Queue<string>(args.Skip(1));
            bool scripted = steps.Count > 0;
            lastShot = args.SkipWhile(a => a != "shot").Skip(1).FirstOrDefault();
            if (scripted) CloseBoxes();
            screen.Amendment = Screens.Table[args[0]](screen);
            Console.WriteLine("screen " + args[0] + ": " + screen.Amendment.GetType().FullName);
            screen.Load();
            screen.Form.Shown += (s, e) =>
            {
                Select();
                PrintButtons();
                if (scripted) screen.Form.BeginInvoke(new Action(() => { RunSteps(steps); screen.Form.Close(); }));
            };
            Application.Run(screen.Form);
            return 0;
        }

        static void RunSteps(Queue<string> steps)
        {
            while (steps.Count > 0)
            {
                string step = steps.Dequeue();
                switch (step)
                {
                    case "row": string list = steps.Dequeue(), row = steps.Dequeue(); Run(step, () => screen.Find<Sage.StandIn.RowList>(list).ClickRow(int.Parse(row))); break;
                    case "click": string button = steps.Dequeue(); Run(step, () => screen.Find<Button>(button).PerformClick()); break;
                    case "save": Run(step, () => screen.Find<Button>("saveButton").PerformClick()); break;
                    case "tab": var tabs = screen.Find<TabControl>(steps.Dequeue()); string page = steps.Dequeue(); Run(step, () => tabs.SelectedIndex = int.Parse(page)); break;
                    case "select": Select(); break;
                    case "shot": lastShot = steps.Dequeue(); Shot(screen.Form, lastShot); break;
                    default: Console.WriteLine("unknown step " + step); break;
                }
                Application.DoEvents();
                PrintButtons();
            }
        }

        /// <summary>The screen shows its record (the first bound object), if it has one.</summary>
        static void Select()
        {
            if (screen.Amendable.BoundObjects.Count > 0) Run("select", () => screen.Amendable.RaiseNewBusinessObjectSelected(screen.Amendable.BoundObjects[0]));
        }

        /// <summary>Runs what a step sets off; an exception from the amendment is printed, as the host would report it.</summary>
        static void Run(string step, Action action)
        {
            try { action(); }
            catch (Exception ex) { Console.WriteLine("error in " + step + ": " + ex.GetType().Name + ": " + ex.Message); }
        }

        /// <summary>Prints the buttons of the screen's button panel with their state.</summary>
        static void PrintButtons()
        {
            Console.WriteLine("buttons: " + string.Join(" ", screen.Panel.Controls.Cast<Control>()
                .Select(c => c.Name + "[" + c.Text + "]" + (c.Enabled ? "" : "(disabled)"))));
        }

        /// <summary>In step mode: prints and closes each message box (the user's OK).</summary>
        static void CloseBoxes()
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != screen.Form).ToList())
                {
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Console.WriteLine("message: " + (text == null ? box.Text : text.GetValue(box)));
                    if (lastShot != null) Shot(box, lastShot.Replace(".png", "-message" + ++boxes + ".png"));
                    box.Close();
                }
            };
            timer.Start();
        }

        static void Shot(Form form, string file)
        {
            Application.DoEvents();
            using (var picture = new Bitmap(form.Width, form.Height))
            {
                using (var g = Graphics.FromImage(picture)) g.CopyFromScreen(form.Location, Point.Empty, form.Size);
                picture.Save(file);
            }
            Console.WriteLine("shot: " + file);
        }
    }
}
