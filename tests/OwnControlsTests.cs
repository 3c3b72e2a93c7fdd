/*
 * These tests exercise the library's own dialogs (the new routine dialog, new data, the filter
 * pad) through the dialogs that open them, on the CtrlDemo module. Each test instance first loads
 * the controls fixtures into the virtual controller and wraps CtrlDemo in a Module. The dialogs
 * use that Module for positions and context. Tests that create a trap or data check the module
 * text afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>The library's own controls (filter panel, new data, new routine) through their callers,
    /// on tests/data/controls/CtrlDemo.mod.</summary>
    public class OwnControlsTests
    {
        /// <summary>
        /// Used both for building text positions and as the context the dialogs read routines and
        /// data from.
        /// </summary>
        private readonly Module _module;

        public OwnControlsTests()
        {
            VirtualController.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "controls"));
            // The module is addressed by the path RAPID/T_ROB1/CtrlDemo under the controller URL.
            _module = new Module(ModuleInfo.CreateFromUrl(DclBase.ControllerUrl + "/RAPID/T_ROB1/CtrlDemo"));
        }

        private static int Row(ListView list, string text)
        {
            // Returns the index of the first item whose text matches exactly, or -1 if none does.
            return list.Items.Cast<ListViewItem>().ToList().FindIndex(i => i.Text == text);
        }

        private static void Type(Control dialog, string box, string text)
        {
            // The recursive Find searches nested controls too. The [0] throws if no control has
            // that name.
            dialog.Controls.Find(box, true)[0].Text = text;
        }

        /// <summary>A tap on a button of a pad.</summary>
        private static void Tap(Control pad, string name)
        {
            Control button = pad.Controls.Find(name, true)[0];
            // Control.OnClick is protected, so reflection is used to raise Click on whatever
            // control has that name, button or not.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void TrapWizardCreatesTheNewTrapAndPicksIt()
        {
            // Opens directly on the CONNECT that spans columns 5 to 32 of row 7.
            TpsCtrlChangeConnectStatement connect = new TpsCtrlChangeConnectStatement(new TextPos(_module.Info, 7, 5, 7, 32), null, _module);
            connect.ShowMe(Host.NewForm());
            Host.Find<ListView>(connect).ActivateItem(1); // the trap row
            TpsCtrlProcCallWizard wizard = Host.Find<TpsCtrlProcCallWizard>(connect.Parent);
            // The "New..." item is found by its text, not by its index.
            wizard.Menu.MenuItems.Cast<Windows.Forms.MenuItem>().First(i => i.Text == "New...").PerformClick();
            TpsCtrlAddRoutine addTrap = Host.Find<TpsCtrlAddRoutine>(connect.Parent);
            Type(addTrap, "AddRoutineName", "trStop");
            addTrap.ActionItem.PerformClick();

            // The new trap is written into the module text before the wizard's list is checked for
            // it.
            Assert.Contains("TRAP trStop", VirtualController.GetModuleText("CtrlDemo"));
            ListView traps = Host.Find<ListView>(wizard);
            traps.ActivateItem(Row(traps, "trStop"));
            wizard.ActionItem.PerformClick();
            connect.ActionItem.PerformClick();
            Assert.Equal("CONNECT intno1 WITH trStop;", connect.StatementText);
        }

        [Fact]
        public void NewNumDataIsDeclaredAndTaken()
        {
            TpsCtrlEditDataObjectReference edit = new TpsCtrlEditDataObjectReference("num", "cnt", _module, null, new TextPos(_module.Info, 9, 5, 9, 13));
            edit.ShowMe(Host.NewForm());
            Host.Find<ListView>(edit).ActivateItem(0); // New...
            TpsCtrlRapidDataAdd add = Host.Find<TpsCtrlRapidDataAdd>(edit.Parent);
            Assert.Equal("reg6", add.Controls.Find("RapidDataAddName", true)[0].Text); // reg1..reg5 are system data
            add.ActionItem.PerformClick();

            Assert.Equal("reg6", edit.RapidDataName);
            Assert.Contains("VAR num reg6;", VirtualController.GetModuleText("CtrlDemo"));
        }

        [Fact]
        public void ProcedureFilterKeepsNamesStartingWithIt()
        {
            TpsCtrlProcCallWizard wizard = new TpsCtrlProcCallWizard(new Rapid(), _module, new TextPos(_module.Info, 9, 5, 9, 13));
            wizard.ShowMe(Host.NewForm());
            wizard.Init();
            // After the filter toggle, the test taps M, Y and FilterApply on the pad.
            wizard.Menu.MenuItems[0].PerformClick(); // the filter toggle shows the pad
            TpsCtrlFilterPanel pad = Host.Find<TpsCtrlFilterPanel>(wizard);
            Tap(pad, "M");
            Tap(pad, "Y");
            Tap(pad, "FilterApply");
            string[] names = Host.Find<ListView>(wizard).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            // The filter "MY" keeps names starting with it in either case, so the result is
            // MYother and myProc. The names are sorted ordinally before comparing, so the list's
            // own order is not checked.
            Assert.Equal(new[] { "MYother", "myProc" }, names.OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void NewDataNameIsRefusedWhenEmptyReservedOrDeclared()
        {
            TpsCtrlRapidDataAdd add = new TpsCtrlRapidDataAdd();
            add.ShowMe(Host.NewForm());
            add.Init("num", _module.Info.Url, "RAPID/num");
            // Four names are refused: empty, the reserved word WHILE, the already declared cnt,
            // and 2nd, which starts with a digit. Each leaves DialogResult at None and shows a
            // message that is answered with OK.
            foreach (string name in new[] { "", "WHILE", "cnt", "2nd" })
            {
                Type(add, "RapidDataAddName", name);
                add.ActionItem.PerformClick();
                Assert.Equal(DialogResult.None, add.DialogResult);
                Host.Answer(DialogResult.OK);
            }
            Assert.DoesNotContain("num cnt;", VirtualController.GetModuleText("CtrlDemo"));
        }
    }
}
