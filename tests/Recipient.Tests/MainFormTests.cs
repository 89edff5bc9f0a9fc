/*
 * Exercises MainForm end to end by calling its private handlers and reading its private fields
 * through reflection, much as its menus and startup would. Each test gets a fresh form and its own
 * temporary folder. Sample files are copied into that folder, so loading and saving never touch
 * the originals. Modal dialogs would block the test thread, so the Answer method runs the action
 * while a timer answers them and records each dialog's text in shown. Tests then assert on form
 * state, on shown and on the written files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Publisher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Recipient.Tests
{
	// Drives MainForm through its own handlers, as the menus call them; modal dialogs are answered from a timer.
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// Reflection flags for the form's non-public instance fields and methods, which hold all
		/// the state the tests inspect.
		/// </summary>
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		/// <summary>
		/// Each test instance gets its own folder, so one test's saves never reach another test's
		/// files; Dispose deletes it recursively.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly MainForm form = new MainForm();
		/// <summary>
		/// Texts of modal dialogs in the order they opened, one entry per dialog; entry 0 is always
		/// the startup message recorded by the constructor.
		/// </summary>
		private readonly List<string> shown = new List<string>();

		public MainFormTests()
		{
			Directory.CreateDirectory(dir);
			// Showing the form runs its load step, which tries the first command-line argument and
			// shows an error box; Answer closes that box, so construction doesn't hang.
			Answer(DialogResult.OK, () => form.Show());
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete(dir, true);
		}

		private object Field(string name)
		{
			return typeof(MainForm).GetField(name, Private).GetValue(form);
		}

		private void Call(string method, params object[] args)
		{
			try
			{
				typeof(MainForm).GetMethod(method, Private).Invoke(form, args);
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the handler's own exception with its stack trace instead of the
				// reflection wrapper, so Assert.ThrowsAny and test failures show the real cause.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		private void Click(string handler)
		{
			// Handlers have the usual (sender, EventArgs) signature; a null sender is passed.
			Call(handler, null, EventArgs.Empty);
		}

		private DataGrid Grid { get { return (DataGrid)Field("dataGridMain"); } }

		private StuInfoFileType FileType { get { return (StuInfoFileType)Field("filetypeCurrent"); } }

		private bool Modified { get { return (bool)Field("bHasModify"); } }

		/// <summary>
		/// The currency manager for the grid's current source and member gives the position and row
		/// count of whatever table the grid shows, child tables included.
		/// </summary>
		private CurrencyManager Current { get { return (CurrencyManager)form.BindingContext[Grid.DataSource, Grid.DataMember]; } }

		private DataRow CurrentRow { get { return ((DataRowView)Current.Current).Row; } }

		private string Sample(string name)
		{
			string path = Path.Combine(dir, name);
			// Overwrites an earlier copy, so a test can modify or truncate its sample freely.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", name), path, true);
			return path;
		}

		// As MainForm_Load opens the file named on the command line.
		private void Open(string path)
		{
			Call("LoadFile", path);
			// LoadFile is called directly, so the grid is bound here to the form's current view
			// with an empty data member, making it show that view's top-level rows.
			Grid.SetDataBinding(Field("dataViewCurrent"), "");
		}

		// Runs action; a file dialog it shows is given fileName, the About dialog its button, a message box result,
		// on every tick until the dialog closes.
		private void Answer(DialogResult result, Action action, string fileName = null)
		{
			// The timer fires many times while a dialog stays open; this set keeps each dialog's
			// text from being recorded twice.
			HashSet<Form> answered = new HashSet<Form>();
			if (fileName != null)
			{
				// Mono's file dialog would start in the folder of an earlier test, deleted since
				((FileDialog)Field("openFileDialog")).InitialDirectory = dir;
				((FileDialog)Field("saveFileDialog")).InitialDirectory = dir;
			}
			// A Windows Forms timer ticks on the UI message loop, which a modal dialog keeps
			// pumping, so it runs while action is blocked in ShowDialog.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// Copied first, because closing a dialog changes Application.OpenForms during the
				// loop.
				foreach (Form dialog in new List<Form>(Application.OpenForms.Cast<Form>()))
				{
					if (!dialog.Modal || !dialog.Visible)
					{
						continue;
					}
					// Message boxes keep their body text in this private field; for other dialogs,
					// the caption is recorded instead.
					FieldInfo text = dialog.GetType().GetField("msgbox_text", Private);
					if (answered.Add(dialog))
					{
						shown.Add(text != null ? (string)text.GetValue(dialog) : dialog.Text);
					}
					if (dialog is AboutForm)
					{
						((Button)dialog.AcceptButton).PerformClick();
					}
					else if (dialog.Text.EndsWith("数据文件"))
					{
						// The caption's prefix tells the open dialog from the save dialog, so the
						// file name is typed into the one actually shown.
						FileDialog files = (FileDialog)Field(dialog.Text.StartsWith("打开") ? "openFileDialog" : "saveFileDialog");
						((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(files)).Text = fileName;
						((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(files)).PerformClick();
					}
					else
					{
						// Setting DialogResult on a modal form closes it and returns this value to
						// the code that showed it.
						dialog.DialogResult = result;
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				// Disposing stops the timer, so no dialog shown later in the test is answered with
				// this call's values.
				timer.Dispose();
			}
		}

		private void Popup(string menuItem)
		{
			// Raising the menu's popup event lets the form update its items' Enabled state, as it
			// would when the menu opens.
			typeof(MenuItem).GetMethod("OnPopup", Private).Invoke(Field(menuItem), new object[] { EventArgs.Empty });
		}

		[Fact]
		public void StartHoldsAllTableStylesRegistersTheFileTypeAndTriesTheFirstArgument()
		{
			foreach (string table in new string[] { "学生基本资料", "家庭成员", "简历", "学生完成资料", "学生评价资料", "学期总结", "处分记录", "获奖记录" })
			{
				// Grid table styles are keyed by mapping name, so each of these table names must
				// have a style.
				Assert.NotNull(Grid.TableStyles[table]);
			}
			Assert.Equal("Telronex.stmpub", Registry.ClassesRoot.OpenSubKey(".stmpub").GetValue(null));
			// The open command must end by passing the file path as "%1".
			Assert.EndsWith("\" \"%1\"", (string)Registry.ClassesRoot.OpenSubKey(@"Telronex.stmpub\shell\open\command").GetValue(null));
			Assert.Equal(new string[] { "文件(&F)", "表格(&T)", "帮助(&H)" }, form.Menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
			// the test host's first argument is no record file: Load refused it
			Assert.Equal(new string[] { "错误的文件格式或文件已经遭到破坏。" }, shown);
			Assert.Equal(StuInfoFileType.UNKNOWN, FileType);
			Popup("menuItemFile");
			Assert.False(((MenuItem)Field("menuItemFile_Save")).Enabled);
			Assert.False(((MenuItem)Field("menuItemFile_SaveAs")).Enabled);
		}

		[Fact]
		public void OpenBasicFileEditsTheSexLookupColumn()
		{
			string path = Sample("basic.stmpub");
			// The file dialog is answered with the sample path, so the real open handler loads it.
			Answer(DialogResult.OK, () => Click("menuItemFile_Open_Click"), path);
			Assert.Equal(StuInfoFileType.XBAS, FileType);
			Assert.Equal(3, Current.Count);
			Assert.False(Modified);
			Popup("menuItemTable");
			Assert.True(((MenuItem)Field("menuItemTable_Back")).Enabled);

			// Column 3 holds the sex lookup, edited through a visible ComboBox in the grid.
			Grid.CurrentCell = new DataGridCell(0, 3);
			ComboBox combo = Grid.Controls.OfType<ComboBox>().Single(c => c.Visible);
			Assert.Equal("男", combo.Text);
			combo.SelectedIndex = combo.FindStringExact("女");
			// Leaving the cell commits the combo's choice; EndCurrentEdit then pushes it into the
			// row.
			Grid.CurrentCell = new DataGridCell(0, 4);
			Call("EndCurrentEdit");
			dsStuBase data = (dsStuBase)Field("dsStuBase");
			// The row stores the lookup id, not the displayed text.
			Assert.Equal(data.sex.Select("text = '女'")[0]["id"], data.StudentBas.Rows[0]["Sex"]);
			Assert.True(Modified);
		}

		[Fact]
		public void ChildTableAndBackToTheStudents()
		{
			Open(Sample("basic.stmpub"));
			Grid.NavigateTo(0, "家庭成员");
			Assert.Equal("家庭成员", CurrentRow.Table.TableName);
			Assert.Equal(2, Current.Count);
			((DataRowView)Current.Current)["Phone"] = "88888888";
			// The child edit alone doesn't set the modified flag; it is set only once Back returns
			// to the student table.
			Assert.False(Modified);
			Click("menuItemTable_ParentRowsVisible_Click");
			Assert.False(Grid.ParentRowsVisible);
			Click("menuItemTable_Back_Click");
			Assert.Equal("学生基本资料", CurrentRow.Table.TableName);
			Assert.True(Modified);
		}

		[Fact]
		public void OpenFinishFileFiltersTheMarks()
		{
			Open(Sample("finish.stmpub"));
			Assert.Equal(StuInfoFileType.XFIN, FileType);
			Assert.Equal(3, Current.Count);
			Assert.Equal(3, ((DataView)Field("dataViewMark078")).Count);
			// Each filtered mark view exposes a different number of lookup rows from the same
			// sample.
			Assert.Equal(4, ((DataView)Field("dataViewMark0278")).Count);
			Assert.Equal(5, ((DataView)Field("dataViewMark01569")).Count);
			Assert.Equal(5, ((DataView)Field("dataViewPromotype")).Count);
		}

		[Fact]
		public void OpenAppraiseFileComputesTotalsAndTakesTheFirstTerm()
		{
			Open(Sample("appraise.stmpub"));
			Assert.Equal(StuInfoFileType.XAPP, FileType);
			Assert.False(((DataView)Field("dataViewCurrent")).AllowEdit);
			dsStuAppraise data = (dsStuAppraise)Field("dsStuAppraise");
			DataRow missingForeLang = data.Summary.Select("StuID = 'S003'")[0];
			Assert.Equal(DBNull.Value, missingForeLang["ForeLangSco"]);
			// S003 has no foreign-language score, yet its total is 880, so the null is skipped
			// rather than making the sum null.
			Assert.Equal(880m, Convert.ToDecimal(missingForeLang["TotalSco"]));
			DataRow added = data.Summary.NewRow();
			added["StuID"] = "S002";
			added["MathsSco"] = 60m;
			data.Summary.Rows.Add(added);
			// A new summary row takes the first term's id; with only MathsSco = 60, TotalSco is
			// 60.
			Assert.Equal(data.Term[0]["TermID"], added["TermID"]);
			Assert.Equal(60m, Convert.ToDecimal(added["TotalSco"]));
			Assert.True(Modified);
			Grid.NavigateTo(0, "学期总结");
			Assert.Equal(2, Current.Count);
		}

		[Fact]
		public void RefusesAnotherKindAndADamagedFile()
		{
			// The basic-file loader rejects a finish file and leaves no dataset or file type
			// behind.
			Assert.ThrowsAny<Exception>(() => Call("LoadXBASFile", Sample("finish.stmpub")));
			Assert.Null(Field("datasetCurrent"));
			Assert.Equal(StuInfoFileType.UNKNOWN, FileType);
			string damaged = Sample("appraise.stmpub");
			// Cutting the file to 500 characters leaves XML that fails to parse.
			File.WriteAllText(damaged, File.ReadAllText(damaged).Substring(0, 500));
			shown.Clear();
			Answer(DialogResult.OK, () => Assert.ThrowsAny<Exception>(() => Call("LoadFile", damaged)));
			Assert.Equal(new string[] { "错误的文件格式或文件已经遭到破坏。" }, shown);
			Assert.Equal(StuInfoFileType.UNKNOWN, FileType);
			Assert.Equal("", Field("filepathCurrent"));
		}

		[Fact]
		public void SaveWritesTheDiffGramBackAndSaveAsToTheChosenFile()
		{
			string path = Sample("basic.stmpub");
			Open(path);
			CurrentRow["Name"] = "张卫";
			Click("menuItemFile_Save_Click");
			Assert.False(Modified);
			string text = File.ReadAllText(path);
			// The save writes a DiffGram that keeps the modified marker and uses the table's XML
			// name, not its display name.
			Assert.Contains("<StudentBas diffgr:id=\"StudentBas1\" msdata:rowOrder=\"0\" diffgr:hasChanges=\"modified\">", text);
			Assert.DoesNotContain("学生基本资料", text);
			Assert.Equal("学生基本资料", ((dsStuBase)Field("dsStuBase")).StudentBas.TableName);
			dsStuBase reread = new dsStuBase();
			reread.ReadXml(path, XmlReadMode.DiffGram);
			Assert.Equal("张卫", reread.StudentBas.Rows[0]["Name"]);

			string other = Path.Combine(dir, "other.stmpub");
			Answer(DialogResult.OK, () => Click("menuItemFile_SaveAs_Click"), other);
			Assert.Equal(other, Field("filepathCurrent"));
			Assert.Equal(File.ReadAllText(path), File.ReadAllText(other));
		}

		[Fact]
		public void ClosingWithChangesAsksCancelKeepsNoDiscards()
		{
			string path = Sample("basic.stmpub");
			Open(path);
			string before = File.ReadAllText(path);
			CurrentRow["Name"] = "张卫";
			Answer(DialogResult.Cancel, () => form.Close());
			// Skip(1) drops the startup error, leaving only the save prompt, which Cancel
			// answered.
			Assert.Equal(new string[] { "关闭程序前需要保存当前文件吗？" }, shown.Skip(1));
			Assert.True(form.Visible);
			Answer(DialogResult.No, () => form.Close());
			Assert.False(form.Visible);
			Assert.Equal(before, File.ReadAllText(path));
		}

		[Fact]
		public void OpeningAnotherFileWithChangesAsksYesSaves()
		{
			string path = Sample("basic.stmpub");
			Open(path);
			CurrentRow["Name"] = "张卫";
			// Yes saves the edited basic file before the finish sample is opened.
			Answer(DialogResult.Yes, () => Click("menuItemFile_Open_Click"), Sample("finish.stmpub"));
			Assert.Equal("打开新文件前需要保存当前文件吗？", shown[1]);
			Assert.Contains("张卫", File.ReadAllText(path));
			Assert.Equal(StuInfoFileType.XFIN, FileType);
		}

		[Fact]
		public void AboutOpensTheDialogAndExitCloses()
		{
			// No result is needed: the About dialog is closed by clicking its accept button.
			Answer(DialogResult.None, () => Click("menuItemHelp_About_Click"));
			Assert.Equal("关于离线档案编辑工具", shown[1]);
			Click("menuItemFile_Exit_Click");
			Assert.False(form.Visible);
		}
	}
}
