using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// New data declaration dialog: the user sets name, storage (VAR, PERS, CONST), scope and an
    /// optional initial value; OK declares the data in the module of the context URL and
    /// RapidDataInfo then describes it.
    /// </summary>
    public class TpsCtrlRapidDataAdd : GTPUMasterDialog_Input1
    {
        private TpsResourceManager _tpsRM;
        private System.Windows.Forms.TextBox _txtName;
        private System.Windows.Forms.TextBox _txtValue;
        private ComboBox _cbStorage;
        private ComboBox _cbScope;

        private string _dataType;
        private string _contextUrl;
        private RapidDataInfo _rapidDataInfo;

        public TpsCtrlRapidDataAdd()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataAdd", ex);
            }
        }

        /// <summary>The data declared by the last OK, null before.</summary>
        public RapidDataInfo RapidDataInfo
        {
            get { return _rapidDataInfo; }
        }

        public void Init(string dataType, string contextUrl, string dataTypeUrl)
        {
            Init(dataType, contextUrl, dataTypeUrl, null);
        }

        /// <summary>
        /// Prepares the dialog for a new declaration. The type is the last segment of the data type
        /// URL, or of dataType when no URL is given; the context URL names the module. The module
        /// places the new declaration after its declarations, so the given extent is not needed.
        /// </summary>
        public void Init(string dataType, string contextUrl, string dataTypeUrl, TextPos declarations)
        {
            try
            {
                string type = string.IsNullOrEmpty(dataTypeUrl) ? dataType : dataTypeUrl;
                _dataType = type.Substring(type.LastIndexOf('/') + 1);
                _contextUrl = contextUrl;
                _rapidDataInfo = null;
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                this.LabelItem.Text = _dataType;
                _txtValue.Text = string.Empty;
                _txtName.Text = ProposeName(_dataType, _contextUrl);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Init", gex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }

        private void InitializeComponent()
        {
            this.Text = _tpsRM.GetString("VIEWRDA_TXT_CAPTION");
            this.Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
            this.LabelItemType.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTDECLDTYE");
            this.LabelAction.Text = _tpsRM.GetString("VIEWRDA_TXT_ACTION");
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
            this.ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
            this.CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");

            _txtName = new System.Windows.Forms.TextBox();
            _txtName.Name = "RapidDataAddName";
            AddRow(MainPanel, 0, _tpsRM.GetString("VIEWRDA_TXT_NAME"), _txtName);
            _cbStorage = NewComboBox(new string[] { "VAR", "PERS", "CONST" });
            _cbStorage.Name = "RapidDataAddStorage";
            AddRow(MainPanel, 1, _tpsRM.GetString("VIEWRDA_TXT_STORAGE"), _cbStorage);
            _cbScope = NewComboBox(new string[] { _tpsRM.GetString("VIEWRDA_TXT_GLOBAL"), "LOCAL" });
            _cbScope.Name = "RapidDataAddScope";
            AddRow(MainPanel, 2, _tpsRM.GetString("VIEWRDA_TXT_SCOPE"), _cbScope);
            _txtValue = new System.Windows.Forms.TextBox();
            _txtValue.Name = "RapidDataAddValue";
            AddRow(MainPanel, 3, _tpsRM.GetString("VIEWRDA_TXT_INITVALUE"), _txtValue);
        }

        internal static ComboBox NewComboBox(string[] items)
        {
            ComboBox cb = new ComboBox();
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.Items.AddRange(items);
            cb.SelectedIndex = 0;
            return cb;
        }

        /// <summary>Puts a caption and its input box on row <paramref name="row"/> of a panel.</summary>
        internal static void AddRow(Control panel, int row, string caption, Control input)
        {
            System.Windows.Forms.Label lb = new System.Windows.Forms.Label();
            lb.Text = caption;
            lb.Location = new Point(10, 10 + row * 45);
            lb.Size = new Size(180, 30);
            input.Location = new Point(200, 10 + row * 45);
            input.Size = new Size(400, 30);
            panel.Controls.Add(lb);
            panel.Controls.Add(input);
        }

        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                string name = _txtName.Text.Trim();
                if (!CheckNewName(this, name, _contextUrl))
                    return;
                string storage = (string)_cbStorage.SelectedItem;
                string declaration = (_cbScope.SelectedIndex == 1 ? "LOCAL " : string.Empty)
                    + storage + " " + _dataType + " " + name
                    + (_txtValue.Text.Trim().Length > 0 ? " := " + _txtValue.Text.Trim() : string.Empty) + ";";
                VirtualController.AddDataDeclaration(ModuleName(_contextUrl), declaration);
                _rapidDataInfo = new RapidDataInfo();
                _rapidDataInfo.Name = name;
                _rapidDataInfo.Url = _contextUrl + "/" + name;
                _rapidDataInfo.DataType = "RAPID/" + _dataType;
                _rapidDataInfo.SymbolType = storage == "VAR" ? SymbolType.Variable
                    : (storage == "PERS" ? SymbolType.Persistent : SymbolType.Constant);
                base.ActionItem_Click(sender, e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }

        /// <summary>The module name, the last segment of a module URL.</summary>
        internal static string ModuleName(string moduleUrl)
        {
            return moduleUrl.Substring(moduleUrl.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The first free name for new data of a type: a prefix by type (reg for num, p for
        /// robtarget, else the first letters of the type name) and the lowest unused number.
        /// </summary>
        private static string ProposeName(string dataType, string moduleUrl)
        {
            string prefix;
            switch (dataType)
            {
                case "num": prefix = "reg"; break;
                case "robtarget": prefix = "p"; break;
                case "jointtarget": prefix = "jpos"; break;
                default: prefix = dataType.Length > 4 ? dataType.Substring(0, 4) : dataType; break;
            }
            int n = 1;
            while (IsDeclared(prefix + n, moduleUrl))
                n++;
            return prefix + n;
        }

        /// <summary>True when a symbol of that name is visible in the module: its own data and
        /// routines, global ones of the task and built-in ones.</summary>
        internal static bool IsDeclared(string name, string moduleUrl)
        {
            using (Rapid rapid = new Rapid())
            {
                SearchPropertiesLimited sp;
                SearchPropertiesLimited.ResetSearchProperties(out sp);
                sp.Types = SymbolType.Constant | SymbolType.Variable | SymbolType.Persistent | SymbolType.Routine | SymbolType.Function;
                sp.Method = SymbolSearchMethod.ListAll;
                return rapid.SearchSymbols(sp, string.Empty, name, moduleUrl).Length > 0;
            }
        }

        /// <summary>
        /// Checks a name for new data or a new routine; a refused name is reported with a message
        /// box over <paramref name="owner"/>.
        /// </summary>
        internal static bool CheckNewName(Control owner, string name, string moduleUrl)
        {
            TpsResourceManager rm = new TpsResourceManager();
            string message = null;
            if (name.Length == 0)
                message = rm.GetString("VIEWRDA_TXT_EMPTYNAME");
            else if (Rapid.IsReservedWord(name))
                message = string.Format(rm.GetString("VIEWRDA_TXT_RESERVEDWORD"), name);
            else if (Rapid.IsValidIdentifier(name) != ValidIdentifierResult.OK)
                message = string.Format(rm.GetString("VIEWRCO_TXT_ERRPARAMNAME"), name);
            else if (IsDeclared(name, moduleUrl))
                message = string.Format(rm.GetString("VIEWRDA_TXT_NAMEEXISTS"), name);
            if (message != null)
                GTPUMessageBox.Show(owner, null, message, owner.Text, MessageBoxIcon.Hand, MessageBoxButtons.OK);
            return message == null;
        }
    }
}
