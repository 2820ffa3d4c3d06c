/*
 * Lets the user view and edit barcode decoder settings for a scanner. On load, MainForm reads
 * barcodescheme.xml from the program's folder into a BarcodeScheme that lists encodings, their
 * parameters and allowed values. It then reads barcodesettings.xml through the shared
 * XmlSerializer, or builds default settings from the scheme when that file is absent or
 * unreadable. The encodings are listed; Enter or the edit button opens EditDecoderForm for the
 * selected encoding's setting. A notSaved flag, raised by edits and by defaults, controls the save
 * button and the prompt shown on closing.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using Alnotor.Warehouse.Compact;
using Alnotor.Warehouse;
using Alnotor.DataCollection.Xml;
using System.Xml;
using System.IO;

namespace Alnotor.BS
{
	/// <summary>
	/// Главная форма.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
        private MainMenu mainMenu1;
        private MenuItem menuItem2;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Folder of the running executable, set in OnLoad; the log, scheme and settings files are
        /// all resolved against it.
        /// </summary>
        private string mainPath = "";
        private ListBox decodersList;
        private Button editButton;
        /// <summary>
        /// Stays null unless LoadScheme succeeds; LoadSettings, FillList and CreateDefaultSettings
        /// all iterate its encodings, so they run only after a successful load.
        /// </summary>
        private BarcodeScheme scheme = null;
        /// <summary>
        /// Holds either the deserialized file contents or defaults built from the scheme; Edit adds
        /// to its Encodings and SaveSettings writes it out.
        /// </summary>
        private Alnotor.Warehouse.Compact.BarcodeSettings settings = null;
        /// <summary>
        /// Set by a modifying edit and by CreateDefaultSettings, and cleared only by a successful
        /// save; CheckInterface and OnClosing read it.
        /// </summary>
        private bool notSaved = false;
        private Label label1;
        private Button saveButton;
        /// <summary>
        /// Created on first use by the Serializer property.
        /// </summary>
        XmlSerializer serializer = null;

		#region public XmlSerializer Serializer { get; }
		/// <summary>
		/// Сериализатор/десериализатор функций сканирования.
		/// </summary>
		public Alnotor.DataCollection.Xml.XmlSerializer Serializer
		{
			get
			{
                // The first call builds the serializer and registers two assemblies, the one that
                // defines the settings types and this executable's own, so types from either can
                // be resolved. Later calls return the same instance.
                if (serializer == null)
                {
                    serializer = new XmlSerializer();
                    serializer.TypeProvider.AddAssembly(
                        typeof(Alnotor.Warehouse.Compact.BarcodeSettings).Assembly);
                    serializer.TypeProvider.AddAssembly(this.GetType().Assembly);
                    return serializer;
                }
                else
                    return serializer;
			}
		}
		#endregion //public XmlSerializer Serializer { get; }

        public MainForm()
        {
            InitializeComponent();
        }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            string path = string.Empty;

            // CodeBase is a URI string, so it is turned into a local file path before the
            // directory is taken. When it is empty, mainPath stays empty and Path.Combine yields
            // bare file names.
            string location = Assembly.GetExecutingAssembly().GetName().CodeBase;
            if (location != "")
                path = Path.GetDirectoryName(new Uri(location).LocalPath);

            mainPath = path;

            // The log must be ready before LoadScheme, which writes to it for every skipped entry
            // and on failure.
            Log.Initialize( Path.Combine( mainPath, "barcodesettings.log" ) );
            
            // The scheme is loaded first because both default settings and the list are built from
            // its encodings.
            bool res = LoadScheme();
            if (!res)
            {
                MessageBox.Show("Не удалось загрузить схему настроек.");
                // The form closes once loading is over, as closing it while it is still being
                // created fails; notSaved is still false here, so no save prompt is shown.
                this.BeginInvoke(new MethodInvoker(Close));
            }
            else
            {
                LoadSettings();
                FillList();
            }
		}

        /// <summary>
        /// Reads the Encodings element, each Encoding in it, its Param elements and their Value
        /// elements. Entries without a required attribute are logged and skipped, not fatal. Any
        /// exception drops the whole scheme, for example a missing Encodings element or a
        /// non-numeric minValue.
        /// </summary>
        private bool LoadScheme()
        {
            string xmlPath = Path.Combine(mainPath, "barcodescheme.xml");
            if (File.Exists(xmlPath))
            {
                try
                {
                    scheme = new BarcodeScheme();

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, no external resources such as a DTD are fetched while the
                    // file is loaded.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(xmlPath);
                    XmlElement eleEncodings = xmlDoc.DocumentElement["Encodings"];
                    // GetElementsByTagName matches descendants at any depth, not only direct
                    // children; the same holds for the Param and Value lookups below.
                    foreach (XmlElement eleEncoding in eleEncodings.GetElementsByTagName("Encoding"))
                    {
                        Encoding encoding = new Encoding();
                        XmlAttribute attr = eleEncoding.Attributes["id"];
                        if (attr == null || string.IsNullOrEmpty(attr.Value))
                        {
                            Log.Write("Не задан id для кодировки.");
                            continue;
                        }
                        else
                            encoding.Id = attr.Value;

                        attr = eleEncoding.Attributes["name"];
                        // The display name falls back to the id; for example, an Encoding with id
                        // "code128" and no name attribute is listed as "code128".
                        if (attr == null || string.IsNullOrEmpty(attr.Value))
                            encoding.Name = encoding.Id;
                        else
                            encoding.Name = attr.Value;
                        
                        foreach (XmlElement eleParam in eleEncoding.GetElementsByTagName("Param"))
                        {
                            Param param = new Param();
                            attr = eleParam.Attributes["id"];
                            if (attr == null || string.IsNullOrEmpty(attr.Value))
                            {
                                Log.Write("Не задан id для параметра кодировки " + encoding.Id);
                                continue;
                            }
                            else
                                param.Id = attr.Value;

                            // A parameter needs both an id and a type; without either it is
                            // skipped and never reaches encoding.Parameters.
                            attr = eleParam.Attributes["type"];
                            if (attr == null || string.IsNullOrEmpty(attr.Value))
                            {
                                Log.Write("Не задан тип для параметра " + param.Id);
                                continue;
                            }
                            else
                                param.Type = attr.Value;

                            attr = eleParam.Attributes["name"];
                            if (attr == null || string.IsNullOrEmpty(attr.Value))
                                param.Name = param.Id;
                            else
                                param.Name = attr.Value;

                            // The bounds are parsed with int.Parse, so a non-numeric value throws
                            // and ends up in the catch below, failing the whole scheme.
                            attr = eleParam.Attributes["minValue"];
                            if (attr != null && !string.IsNullOrEmpty(attr.Value))
                                param.MinValue = int.Parse(attr.Value);

                            attr = eleParam.Attributes["maxValue"];
                            if (attr != null && !string.IsNullOrEmpty(attr.Value))
                                param.MaxValue = int.Parse(attr.Value);

                            attr = eleParam.Attributes["default"];
                            if (attr != null && !string.IsNullOrEmpty(attr.Value))
                                param.Default = attr.Value;

                            foreach (XmlNode eleValue in eleParam.GetElementsByTagName("Value"))
                            {
                                Value value = new Value();
                                attr = eleValue.Attributes["id"];
                                if (attr == null || string.IsNullOrEmpty(attr.Value))
                                {
                                    Log.Write("Не задан id для значения.");
                                    continue;
                                }
                                else
                                    value.Id = attr.Value;
                                
                                // A value with an id but empty inner text is dropped without a log
                                // entry, unlike a value with no id.
                                string txt = eleValue.InnerText;
                                if (!string.IsNullOrEmpty(txt))
                                {
                                    value.Text = txt;
                                    param.Values.Add(value);
                                }
                            }

                            encoding.Parameters.Add(param);
                        }

                        // An encoding whose parameters were all skipped is logged and not added to
                        // the scheme, so it never appears in the list.
                        if (encoding.Parameters.Count == 0)
                            Log.Write("Для кодировки " + encoding.Id + " не задан ни один параметр.");
                        else
                            scheme.Encodings.Add(encoding);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Не удалось загрузить схему настроек.", ex);
                    scheme = null;
                }
            }

            // A partly read scheme is dropped, so false comes when barcodescheme.xml does not
            // exist or fails to load.
            if (scheme == null)
                return false;

            return true;
        }

        /// <summary>
        /// Adds the Encoding objects themselves as list items, so the list shows their string form
        /// and Edit can cast SelectedItem back. Selecting the first item gives initial focus;
        /// CheckInterface also runs when the list is empty.
        /// </summary>
        private void FillList()
        {
            foreach(Encoding encoding in scheme.Encodings)
                decodersList.Items.Add(encoding);

            if (decodersList.Items.Count > 0)
            {
                decodersList.SelectedIndex = 0;
                decodersList.Focus();
            }

            CheckInterface();
        }

        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            SaveSettings();
            CheckInterface();
        }

        private void editButton_Click(object sender, System.EventArgs e)
        {
            bool mod = Edit();
            if (mod)
            {
                notSaved = true;
                CheckInterface();
            }
        }

        /// <summary>
        /// The save button mirrors notSaved exactly. The edit button is turned on once an item is
        /// selected and is not turned off here.
        /// </summary>
        private void CheckInterface()
        {
            if (notSaved)
            {
                saveButton.Enabled = true;
            }
            else
                saveButton.Enabled = false;

            if (decodersList.SelectedItem != null)
                editButton.Enabled = true;
        }

        /// <summary>
        /// Finds the setting whose Name equals the selected encoding's Id, taking the first match.
        /// It returns true only when the dialog closes with OK and reports a modification; cancel
        /// or an unmodified OK give false, and callers raise notSaved only on true.
        /// </summary>
        private bool Edit()
        {
            Encoding encoding = decodersList.SelectedItem as Encoding;
            if (encoding == null)
                return false;
            
            BarcodeEncoding setting = null;
            foreach (BarcodeEncoding saved in settings.Encodings)
            {
                if (saved.Name == encoding.Id)
                {
                    setting = saved;
                    break;
                }
            }
            
            // An encoding present in the scheme but absent from the saved file gets a default
            // setting, added to settings.Encodings so that SaveSettings writes edits to it.
            if(setting == null)
            {
                setting = this.CreateDefaultSetting(encoding);
                settings.Encodings.Add(setting);
            }

            EditDecoderForm dlg = new EditDecoderForm(encoding, setting);
            System.Windows.Forms.DialogResult res = dlg.ShowDialog();
            if (res != DialogResult.OK)
                return false;

            if (!dlg.Modified)
                return false;
            
            return true;
        }

        private void ModifyBarcodeSettings(System.Text.Decoder decoder)
        {
        }

        /// <summary>
        /// Получить настройки сохраненные в файле.
        /// </summary>
        private void LoadSettings()
        {
            // The settings file is read whole and deserialized. A missing file, a read or parse
            // error, or a result that is not a BarcodeSettings leaves settings null, and defaults
            // are then built from the scheme.
            string path = Path.Combine(mainPath, "barcodesettings.xml");

            if (File.Exists(path))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        string xml = reader.ReadToEnd();
                        settings = Serializer.Deserialize(xml) as Alnotor.Warehouse.Compact.BarcodeSettings;
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Не удалось загрузить файл barcodesettings.xml", ex);
                }

            }

            if (settings == null)
            {   //создать настройки по умолчанию
                CreateDefaultSettings();
            }
        }

        /// <summary>
        /// Builds one default setting per scheme encoding. notSaved is raised so the defaults can
        /// be saved and closing asks about them.
        /// </summary>
        private void CreateDefaultSettings()
        {
            settings = new Alnotor.Warehouse.Compact.BarcodeSettings();
            foreach (Encoding enc in scheme.Encodings)
            {
                settings.Encodings.Add(CreateDefaultSetting(enc));
            }
            notSaved = true;
        }

        /// <summary>
        /// A parameter whose id is "enabled" in any letter case and whose .NET type is bool sets
        /// the Enabled property. Every other parameter, including a non-bool "enabled", is stored
        /// through SetField under its id with its default object.
        /// </summary>
        private BarcodeEncoding CreateDefaultSetting(Encoding enc)
        {
            BarcodeEncoding setting = new BarcodeEncoding();
            setting.Name = enc.Id;

            foreach (Param prm in enc.Parameters)
            {
                if (prm.Id.ToLower() == "enabled" && prm.NetType == typeof(bool))
                {
                    setting.Enabled = prm.DefaultBool;
                }
                else
                    setting.SetField(prm.Id, prm.DefaultObj);
            }

            return setting;
        }

        /// <summary>
        /// Сохранить настройки в файл.
        /// </summary>
        private bool SaveSettings()
        {
            if (settings == null || !notSaved)
                return true;

            try
            {
                Serializer.Serialize(settings, Path.Combine(mainPath, "barcodesettings.xml"));
                notSaved = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка сохранения. " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first public property whose name matches ignoring case, or null when none
        /// matches.
        /// </summary>
        private PropertyInfo GetProperty(object obj, string name)
        {
            Type t = obj.GetType();
            PropertyInfo[] props = t.GetProperties();
            foreach (PropertyInfo prop in props)
            {
                if (string.Compare(prop.Name, name, true) == 0)
                    return prop;
            }
            return null;
        }

        /// <summary>
        /// The prompt is shown only when notSaved is set; a clean form closes without asking.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (notSaved)
            {
                System.Windows.Forms.DialogResult msgres = MessageBox.Show("Не все настройки были сохранены. Сохранить изменения?",
                    Text, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                if (msgres == DialogResult.Yes)
                {
                    // When saving fails, the close is cancelled and the window stays open with its
                    // changes; only a successful save or a "No" answer reaches the base call.
                    if (!SaveSettings())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            base.OnClosing (e);
        }

        private void decodersList_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckInterface();
        }

        /// <summary>
        /// Enter in the list opens the editor just as the edit button does, with the same rule for
        /// raising notSaved.
        /// </summary>
        private void decodersList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                bool mod = Edit();
                if (mod)
                {
                    notSaved = true;
                    CheckInterface();
                }
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            SaveSettings();
            CheckInterface();
        }

		/// <summary>
		/// Disposes the designer container when disposing, then lets the base form release the
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
		
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the menu, list and two buttons; both buttons start disabled until CheckInterface
		/// runs. KeyPreview lets the form's KeyDown handler see keys before the focused control.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new MainMenu();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.decodersList = new ListBox();
            this.editButton = new Button();
            this.label1 = new Label();
            this.saveButton = new Button();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Exit";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // decodersList
            // 
            this.decodersList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.decodersList.Location = new System.Drawing.Point(3, 33);
            this.decodersList.Name = "decodersList";
            this.decodersList.Size = new System.Drawing.Size(632, 386);
            this.decodersList.TabIndex = 0;
            this.decodersList.SelectedIndexChanged += new System.EventHandler(this.decodersList_SelectedIndexChanged);
            this.decodersList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.decodersList_KeyDown);
            // 
            // editButton
            // 
            this.editButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.editButton.Enabled = false;
            this.editButton.Location = new System.Drawing.Point(529, 426);
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(106, 24);
            this.editButton.TabIndex = 1;
            this.editButton.Text = "Редактировать";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            this.editButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.editButton_KeyDown);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Настройки:";
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.saveButton.Enabled = false;
            this.saveButton.Location = new System.Drawing.Point(440, 426);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(82, 24);
            this.saveButton.TabIndex = 2;
            this.saveButton.Text = "Сохранить";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            this.saveButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.saveButton_KeyDown);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.decodersList);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "Настройка сканера";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Escape closes from anywhere on the form and goes through OnClosing, so unsaved changes
        /// still prompt.
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        /// <summary>
        /// Enter on a focused button runs the same code as clicking it.
        /// </summary>
        private void editButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                editButton_Click(this, EventArgs.Empty);
        }

        private void saveButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                saveButton_Click(this, EventArgs.Empty);
        }
    }
}

namespace BarcodeSettings.Properties
{
	/// <summary>
	/// Holds one ResourceManager for the "BarcodeSettings.Properties.Resources" resources in this
	/// assembly, created on first access, and a settable culture field for lookups.
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// Менеджер ресурсов.
		/// </summary>
		private static System.Resources.ResourceManager _resMgr;
		/// <summary>
		/// Culture of the strongly typed resource class.
		/// </summary>
		private static System.Globalization.CultureInfo _resCulture;
		
		internal Resources() {}
		
		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public static System.Resources.ResourceManager ResourceManager {
			get {
				if (_resMgr == null)
				{
					_resMgr = new System.Resources.ResourceManager("BarcodeSettings.Properties.Resources", typeof(Resources).Assembly);
				}
				return _resMgr;
			}
		}
		
		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public static System.Globalization.CultureInfo Culture {
			get {
				return _resCulture;
			}
			set {
				_resCulture = value;
			}
		}
	}
}

namespace Alnotor.BS
{
	/// <summary>
	/// Runs MainForm on the application's message loop until it closes; the thread is marked
	/// multithreaded-apartment.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main()
		{
			Application.Run(new BS.MainForm());
		}
	}
}
