/*
 * Runs MainForm against scheme and settings files written beside the exe, then checks the list,
 * the edit dialog, saving and exit through the form's own controls. Each test starts with
 * Ui.Prepare, which clears leftover forms, timers and files, and then Ui.Start. Answers to modal
 * dialogs and message boxes must be registered with Ui.OnModal before the click that opens them,
 * because that click blocks until the modal form closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Alnotor.BS;
using Alnotor.Warehouse.Compact;
using Xunit;

public class MainFormTests
{
	/// <summary>
	/// Encoding b has no name, so the list shows its id. NoId has no id, and neither of c's params
	/// is accepted, so both are logged and left out of the list.
	/// </summary>
	const string Scheme = @"<BarcodeScheme><Encodings>
		<Encoding id='a' name='Alpha'>
			<Param id='enabled' type='bool' name='Включена' default='false' />
			<Param id='flag' type='bool' default='true' />
			<Param id='count' type='int' minValue='1' maxValue='9' default='5' />
			<Param id='mode' type='string' default='x'><Value id='x'>Икс</Value><Value id='y'>Игрек</Value></Param>
			<Param id='text' type='string' default='t' />
		</Encoding>
		<Encoding id='b'><Param id='enabled' type='bool' /></Encoding>
		<Encoding name='NoId'><Param id='p' type='bool' /></Encoding>
		<Encoding id='c'><Param type='bool' /><Param id='q' /></Encoding>
	</Encodings></BarcodeScheme>";
	/// <summary>
	/// The root element BarcodeSettings is the type name the settings reader looks up. Encoding a
	/// is absent here, so it comes from the scheme, yet nothing counts as unsaved.
	/// </summary>
	const string OnlyB = "<BarcodeSettings><Encodings><BarcodeEncoding><Name>b</Name><Enabled>true</Enabled>"
		+ "</BarcodeEncoding></Encodings></BarcodeSettings>";

	[Fact]
	public void ListsValidEncodingsAndLogsSkippedOnes()
	{
		Ui.Prepare(Scheme, null);
		MainForm form = Ui.Start();

		ListBox list = Ui.Get<ListBox>(form, "decodersList");
		List<string> names = new List<string>();
		foreach (object item in list.Items)
			names.Add(item.ToString());
		Assert.Equal(new string[] { "Alpha", "b" }, names);
		Assert.Equal(0, list.SelectedIndex);
		Assert.Contains("Не задан id для кодировки.", Ui.LogText);
		Assert.Contains("Для кодировки c не задан ни один параметр.", Ui.LogText);
	}

	[Theory]
	[InlineData(null)]
	[InlineData("<BarcodeSettings><Encodings>")]
	public void MissingOrUnreadableSettingsComeFromTheScheme(string saved)
	{
		Ui.Prepare(Scheme, saved);
		MainForm form = Ui.Start();

		// Settings built from the scheme are not yet on disk, so Save starts enabled.
		Assert.True(Ui.Get<Button>(form, "saveButton").Enabled);
		BarcodeEncoding a = Ui.Setting(form, "a");
		Assert.False(a.Enabled);
		// GetField returns the value converted to the param's type. The boxed bool true and int 5
		// are expected, and a string "true" would not match.
		Assert.Equal(true, a.GetField("flag"));
		Assert.Equal(5, a.GetField("count"));
		Assert.Equal("x", a.GetField("mode"));
		Assert.Equal("t", a.GetField("text"));
		Assert.True(Ui.Setting(form, "b").Enabled);
	}

	[Fact]
	public void SaveWritesSettingsThatLoadBack()
	{
		Ui.Prepare(Scheme, null);
		MainForm form = Ui.Start();

		Ui.Get<Button>(form, "saveButton").PerformClick();

		Assert.True(File.Exists(Ui.SettingsPath));
		Assert.False(Ui.Get<Button>(form, "saveButton").Enabled);
		// A second form reads the file just saved. Save then starts disabled, and a's values match
		// the scheme defaults.
		MainForm again = Ui.Start();
		Assert.False(Ui.Get<Button>(again, "saveButton").Enabled);
		Assert.False(Ui.Setting(again, "a").Enabled);
		Assert.Equal(5, Ui.Setting(again, "a").GetField("count"));
		Assert.Equal("x", Ui.Setting(again, "a").GetField("mode"));
	}

	[Fact]
	public void EditStoresWhatChangedOnOkOnlyAndSavesIt()
	{
		Ui.Prepare(Scheme, OnlyB);
		MainForm form = Ui.Start();
		Button edit = Ui.Get<Button>(form, "editButton");
		Ui.OnModal(delegate(Form dialog)
		{
			// The changed value must be dropped on Cancel: count stays 5 and Save stays disabled.
			Ui.All<NumericUpDown>(Ui.Get<Panel>(dialog, "editPanel"))[0].Value = 2;
			Ui.Get<Button>(dialog, "cancelButton").PerformClick();
		});
		edit.PerformClick();
		Assert.Equal(5, Ui.Setting(form, "a").GetField("count"));
		Assert.False(Ui.Get<Button>(form, "saveButton").Enabled);

		string title = null;
		List<CheckBox> checks = null;
		List<NumericUpDown> numbers = null;
		List<ComboBox> combos = null;
		List<TextBox> texts = null;
		Ui.OnModal(delegate(Form dialog)
		{
			Panel panel = Ui.Get<Panel>(dialog, "editPanel");
			title = dialog.Text;
			checks = Ui.All<CheckBox>(panel);
			numbers = Ui.All<NumericUpDown>(panel);
			combos = Ui.All<ComboBox>(panel);
			texts = Ui.All<TextBox>(panel);
			// The first check box is the 'enabled' param, so checking it sets the Enabled property
			// rather than a field.
			checks[0].Checked = true;
			numbers[0].Value = 7;
			combos[0].SelectedIndex = 1;
			texts[0].Text = "new";
			Ui.Get<Button>(dialog, "okButton").PerformClick();
		});
		edit.PerformClick();

		Assert.Equal("Alpha", title);
		// A check box shows the param's name attribute, or its id when the name is absent.
		Assert.Equal(new string[] { "Включена", "flag" }, checks.ConvertAll(delegate(CheckBox c) { return c.Text; }));
		// minValue and maxValue become the NumericUpDown range.
		Assert.Equal(new decimal[] { 1, 9 }, new decimal[] { numbers[0].Minimum, numbers[0].Maximum });
		Assert.Equal(new object[] { "Икс", "Игрек" }, new object[] { combos[0].Items[0].ToString(), combos[0].Items[1].ToString() });
		// Only 'text' is a free string; 'mode' has listed values and so gets a combo box.
		Assert.Single(texts);
		Assert.True(Ui.Get<Button>(form, "saveButton").Enabled);
		Ui.Get<Button>(form, "saveButton").PerformClick();
		BarcodeEncoding a = Ui.Setting(Ui.Start(), "a");
		Assert.True(a.Enabled);
		Assert.Equal(true, a.GetField("flag"));
		Assert.Equal(7, a.GetField("count"));
		Assert.Equal("y", a.GetField("mode"));
		Assert.Equal("new", a.GetField("text"));
	}

	[Fact]
	public void ExitWithNothingUnsavedClosesWithoutAsking()
	{
		Ui.Prepare(Scheme, OnlyB);
		MainForm form = Ui.Start();
		string asked = null;
		Ui.OnModal(delegate(Form box)
		{
			asked = Ui.MessageText(box);
			box.DialogResult = DialogResult.No;
		});

		Ui.Exit(form);

		Assert.Null(asked);
		Assert.True(form.IsDisposed);
	}

	[Theory]
	[InlineData(DialogResult.Yes)]
	[InlineData(DialogResult.No)]
	public void ExitWithUnsavedChangesSavesOnYesOnly(DialogResult answer)
	{
		Ui.Prepare(Scheme, null);
		MainForm form = Ui.Start();
		string asked = null;
		Ui.OnModal(delegate(Form box)
		{
			asked = Ui.MessageText(box);
			box.DialogResult = answer;
		});

		Ui.Exit(form);

		Assert.EndsWith("Сохранить изменения?", asked);
		Assert.True(form.IsDisposed);
		Assert.Equal(answer == DialogResult.Yes, File.Exists(Ui.SettingsPath));
	}

	[Fact]
	public void FailedSaveOnExitKeepsTheWindowOpen()
	{
		Ui.Prepare(Scheme, null);
		// A directory at the settings path makes writing the file fail.
		Directory.CreateDirectory(Ui.SettingsPath);
		MainForm form = Ui.Start();
		string error = null;
		Ui.OnModal(delegate(Form box)
		{
			// Registered inside the first answer, this looks for the error box that appears after
			// Yes. The answered list keeps the question box from being handed over twice.
			Ui.OnModal(delegate(Form next)
			{
				error = Ui.MessageText(next);
				next.DialogResult = DialogResult.OK;
			});
			box.DialogResult = DialogResult.Yes;
		});

		Ui.Exit(form);

		Assert.StartsWith("Ошибка сохранения. ", error);
		Assert.False(form.IsDisposed);
		Assert.True(Ui.Get<Button>(form, "saveButton").Enabled);
	}

	[Fact]
	public void MissingSchemeIsToldAndTheWindowCloses()
	{
		Ui.Prepare(null, null);
		string shown = null;
		Ui.OnModal(delegate(Form box)
		{
			shown = Ui.MessageText(box);
			box.DialogResult = DialogResult.OK;
		});

		// Application.Run returns only once the form has closed after the message is dismissed.
		Application.Run(new MainForm());

		Assert.Equal("Не удалось загрузить схему настроек.", shown);
	}
}
