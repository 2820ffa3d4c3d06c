using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Alnotor.BS;
using Alnotor.Warehouse.Compact;
using Xunit;

// The tests share the folder beside BarcodeSettings.exe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives MainForm as a user does: files beside the exe, the form's own controls, and answers to
/// its modal forms.
/// </summary>
static class Ui
{
	public static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath);
	static List<Timer> timers = new List<Timer>();
	static List<Form> answered = new List<Form>();

	public static string SettingsPath
	{
		get { return Path.Combine(Dir, "barcodesettings.xml"); }
	}

	public static string LogText
	{
		get { return File.ReadAllText(Path.Combine(Dir, "barcodesettings.log")); }
	}

	/// <summary>
	/// Writes the scheme and the saved settings beside the exe; null leaves a file out.
	/// </summary>
	public static void Prepare(string scheme, string settings)
	{
		foreach (Timer timer in timers)
			timer.Dispose();
		timers.Clear();
		foreach (Form form in new List<Form>(Forms()))
			form.Dispose();
		if (Directory.Exists(SettingsPath))
			Directory.Delete(SettingsPath);
		foreach (string name in new string[] { "barcodescheme.xml", "barcodesettings.xml", "barcodesettings.log" })
			File.Delete(Path.Combine(Dir, name));
		if (scheme != null)
			File.WriteAllText(Path.Combine(Dir, "barcodescheme.xml"), scheme);
		if (settings != null)
			File.WriteAllText(SettingsPath, settings);
	}

	/// <summary>
	/// Shows a new MainForm; a message box while it loads fails the test instead of waiting.
	/// </summary>
	public static MainForm Start()
	{
		string shown = null;
		Timer guard = OnModal(delegate(Form box)
		{
			shown = MessageText(box);
			box.DialogResult = DialogResult.OK;
		});
		MainForm form = new MainForm();
		form.Show();
		Application.DoEvents();
		guard.Dispose();
		Assert.Null(shown);
		return form;
	}

	public static T Get<T>(Control parent, string name) where T : Control
	{
		return (T)parent.Controls.Find(name, true)[0];
	}

	public static List<T> All<T>(Control parent) where T : Control
	{
		List<T> found = new List<T>();
		foreach (Control control in parent.Controls)
			if (control is T)
				found.Add((T)control);
		return found;
	}

	public static void Exit(Form form)
	{
		form.Menu.MenuItems[0].PerformClick();
		Application.DoEvents();
	}

	/// <summary>
	/// Hands the next modal form, a dialog or a message box, to answer.
	/// </summary>
	public static Timer OnModal(Action<Form> answer)
	{
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			foreach (Form form in Forms())
				if (form.Modal && !answered.Contains(form))
				{
					timer.Stop();
					answered.Add(form);
					answer(form);
					return;
				}
		};
		timers.Add(timer);
		timer.Start();
		return timer;
	}

	/// <summary>
	/// The text of a message box: Mono draws it and keeps it in a field of its form.
	/// </summary>
	public static string MessageText(Form box)
	{
		return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
	}

	public static BarcodeEncoding Setting(MainForm form, string id)
	{
		Alnotor.Warehouse.Compact.BarcodeSettings settings = (Alnotor.Warehouse.Compact.BarcodeSettings)typeof(MainForm)
			.GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		return settings.Encodings.Find(delegate(BarcodeEncoding e) { return e.Name == id; });
	}

	static List<Form> Forms()
	{
		List<Form> forms = new List<Form>();
		foreach (Form form in Application.OpenForms)
			forms.Add(form);
		return forms;
	}
}
