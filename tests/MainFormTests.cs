using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Alnotor.BS;
using Alnotor.Warehouse.Compact;
using Xunit;

public class MainFormTests
{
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

		Assert.True(Ui.Get<Button>(form, "saveButton").Enabled);
		BarcodeEncoding a = Ui.Setting(form, "a");
		Assert.False(a.Enabled);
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
		MainForm again = Ui.Start();
		Assert.False(Ui.Get<Button>(again, "saveButton").Enabled);
		Assert.False(Ui.Setting(again, "a").Enabled);
		Assert.Equal(5, Ui.Setting(again, "a").GetField("count"));
		Assert.Equal("x", Ui.Setting(again, "a").GetField("mode"));
	}
}
