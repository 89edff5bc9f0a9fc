/*
 * Opens one of three kinds of student-record XML files (stored as ADO.NET DiffGrams) into a single
 * DataGrid, lets the user edit them and writes them back. The constructor builds every grid table
 * style once against empty temporary datasets; LoadFile then tries the basic, finish and appraise
 * loaders in turn until one accepts the file's FileInfo marker. Each loader renames the tables to
 * the display names that those styles map to, points the shared lookup views at its own lookup
 * tables, and hooks row events so SetModify raises the unsaved-changes flag. SaveFile switches the
 * tables back to their schema names only while writing. The Open, Save, Save As and closing
 * handlers each commit the grid's pending edit first and ask before discarding changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Publisher;
using Microsoft.Win32;

namespace Recipient
{
	/// <summary>
	/// Holds at most one loaded dataset at a time. filetypeCurrent records which of the three typed
	/// dataset fields is live, and UNKNOWN means nothing is loaded; the menu state, CloseFile and
	/// SaveFile all branch on it.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGrid dataGridMain;
		/// <summary>
		/// The view the grid is bound to. Each loader points its Table at that file's top-level
		/// student table and sets the Allow flags for that file type.
		/// </summary>
		private DataView dataViewCurrent; 
		/// <summary>
		/// Path of the loaded file, or of the last successful save. It is empty after CloseFile or
		/// a failed load. Save writes back to it, and Save As offers it as the default file name.
		/// </summary>
		private string filepathCurrent;
		/// <summary>
		/// The same object as whichever typed dataset is loaded, held as a plain DataSet so
		/// SaveFile can call WriteXml without switching on the file type.
		/// </summary>
		private DataSet datasetCurrent;
		/// <summary>
		/// After a successful load, only the typed dataset matching filetypeCurrent is non-null.
		/// The other two stay null, apart from the short window inside LoadALLDataGridStyles.
		/// </summary>
		private dsStuBase dsStuBase;
		private dsStuFinish dsStuFinish;
		private dsStuAppraise dsStuAppraise;
		/// <summary>
		/// Starts as UNKNOWN. It is set to a concrete type only at the end of a loader that fully
		/// succeeded, and goes back to UNKNOWN on a failed load or CloseFile.
		/// </summary>
		private StuInfoFileType filetypeCurrent = StuInfoFileType.UNKNOWN;
		/// <summary>
		/// Set by SetModify whenever a hooked table reports a changed or deleted row. Cleared by a
		/// successful load, a successful save and CloseFile; the prompts on open and on close check
		/// it.
		/// </summary>
		private bool	bHasModify;	
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemFile_Open;
		private System.Windows.Forms.MenuItem menuItemFile_Save;
		private System.Windows.Forms.MenuItem menuItemFile_SaveAs;
		private System.Windows.Forms.MenuItem menuItemFile_Sep1;
		private System.Windows.Forms.MenuItem menuItemFile_Exit;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		/// <summary>
		/// Lookup views for the combo-box columns. The column styles bind to these view objects
		/// once at startup, and the loaders only change each view's Table. Because of that, the
		/// same styles list the values of whichever file is open, without being rebuilt.
		/// </summary>
		private DataView dataViewSex;
		private DataView dataViewNation;
		private DataView dataViewResitype;
		private DataView dataViewPolipresent;
		/// <summary>
		/// The four mark views share one mark table, each with a different RowFilter. For example,
		/// "id IN (0,7,8)" keeps only the rows whose id is 0, 7 or 8, so a combo bound to that view
		/// offers just those three entries.
		/// </summary>
		private DataView dataViewMark078;
		private DataView dataViewMark023489;
		private DataView dataViewMark0278;
		private DataView dataViewMark01569;
		private DataView dataViewPromotype;
		private DataView dataViewTerm;
		private DataView dataViewPunishlevel;
		private DataView dataViewAwardclass;
		private DataView dataViewAwardlevel;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItemHelp_About;
		private System.Windows.Forms.MenuItem menuItemTable;
		private System.Windows.Forms.MenuItem menuItemTable_Back;
		private System.Windows.Forms.MenuItem menuItemTable_ParentRowsVisible;

		/// <summary>
		/// Designer container released in Dispose; the data views and menus above are created
		/// directly in InitializeComponent.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The order matters here. InitializeComponent must create the grid and the lookup views
		/// before LoadALLDataGridStyles adds styles that refer to them.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
			// The new object is created around the grid and not stored in any field of this form.
			new DataGridRelationsFix(dataGridMain);
			// Table styles are built once here and stay in dataGridMain.TableStyles for the form's
			// lifetime. Later loads only rename tables so that they match these styles.
			LoadALLDataGridStyles();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases whichever typed dataset is still loaded. The null checks cover the normal
			// case where two or all three are null.
			if( disposing )
			{
				if (dsStuFinish != null) dsStuFinish.Dispose();
				if (dsStuBase != null) dsStuBase.Dispose();
				if (dsStuAppraise != null) dsStuAppraise.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.dataGridMain = new System.Windows.Forms.DataGrid();
			this.dataViewCurrent = new System.Data.DataView();
			this.dataViewMark078 = new System.Data.DataView();
			this.dataViewMark023489 = new System.Data.DataView();
			this.dataViewMark0278 = new System.Data.DataView();
			this.dataViewMark01569 = new System.Data.DataView();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemFile_Open = new System.Windows.Forms.MenuItem();
			this.menuItemFile_Save = new System.Windows.Forms.MenuItem();
			this.menuItemFile_SaveAs = new System.Windows.Forms.MenuItem();
			this.menuItemFile_Sep1 = new System.Windows.Forms.MenuItem();
			this.menuItemFile_Exit = new System.Windows.Forms.MenuItem();
			this.menuItemTable = new System.Windows.Forms.MenuItem();
			this.menuItemTable_Back = new System.Windows.Forms.MenuItem();
			this.menuItemTable_ParentRowsVisible = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuItemHelp_About = new System.Windows.Forms.MenuItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.dataViewSex = new System.Data.DataView();
			this.dataViewNation = new System.Data.DataView();
			this.dataViewResitype = new System.Data.DataView();
			this.dataViewPolipresent = new System.Data.DataView();
			this.dataViewPromotype = new System.Data.DataView();
			this.dataViewTerm = new System.Data.DataView();
			this.dataViewPunishlevel = new System.Data.DataView();
			this.dataViewAwardclass = new System.Data.DataView();
			this.dataViewAwardlevel = new System.Data.DataView();
			((System.ComponentModel.ISupportInitialize)(this.dataGridMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewCurrent)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark078)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark023489)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark0278)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark01569)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewSex)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewNation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewResitype)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewPolipresent)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewPromotype)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewTerm)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewPunishlevel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewAwardclass)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewAwardlevel)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridMain
			// 
			this.dataGridMain.BackgroundColor = System.Drawing.Color.Gainsboro;
			this.dataGridMain.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridMain.DataMember = "";
			this.dataGridMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridMain.FlatMode = true;
			this.dataGridMain.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridMain.Name = "dataGridMain";
			this.dataGridMain.Size = new System.Drawing.Size(632, 425);
			this.dataGridMain.TabIndex = 0;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemFile,
																					 this.menuItemTable,
																					 this.menuItemHelp});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemFile_Open,
																						 this.menuItemFile_Save,
																						 this.menuItemFile_SaveAs,
																						 this.menuItemFile_Sep1,
																						 this.menuItemFile_Exit});
			this.menuItemFile.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.menuItemFile.Text = "文件(&F)";
			this.menuItemFile.Popup += new System.EventHandler(this.MainForm_MenuStart);
			// 
			// menuItemFile_Open
			// 
			this.menuItemFile_Open.Index = 0;
			this.menuItemFile_Open.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemFile_Open.Text = "打开(&O)...";
			this.menuItemFile_Open.Click += new System.EventHandler(this.menuItemFile_Open_Click);
			// 
			// menuItemFile_Save
			// 
			this.menuItemFile_Save.Index = 1;
			this.menuItemFile_Save.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemFile_Save.Text = "保存(&S)";
			this.menuItemFile_Save.Click += new System.EventHandler(this.menuItemFile_Save_Click);
			// 
			// menuItemFile_SaveAs
			// 
			this.menuItemFile_SaveAs.Index = 2;
			this.menuItemFile_SaveAs.Text = "另存为(&A)...";
			this.menuItemFile_SaveAs.Click += new System.EventHandler(this.menuItemFile_SaveAs_Click);
			// 
			// menuItemFile_Sep1
			// 
			this.menuItemFile_Sep1.Index = 3;
			this.menuItemFile_Sep1.Text = "-";
			// 
			// menuItemFile_Exit
			// 
			this.menuItemFile_Exit.Index = 4;
			this.menuItemFile_Exit.Text = "退出(&X)";
			this.menuItemFile_Exit.Click += new System.EventHandler(this.menuItemFile_Exit_Click);
			// 
			// menuItemTable
			// 
			this.menuItemTable.Index = 1;
			this.menuItemTable.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemTable_Back,
																						  this.menuItemTable_ParentRowsVisible});
			this.menuItemTable.Text = "表格(&T)";
			this.menuItemTable.Popup += new System.EventHandler(this.MainForm_MenuStart);
			// 
			// menuItemTable_Back
			// 
			this.menuItemTable_Back.Index = 0;
			this.menuItemTable_Back.Text = "回退到父表(&B)";
			this.menuItemTable_Back.Click += new System.EventHandler(this.menuItemTable_Back_Click);
			// 
			// menuItemTable_ParentRowsVisible
			// 
			this.menuItemTable_ParentRowsVisible.Index = 1;
			this.menuItemTable_ParentRowsVisible.Text = "显示父行栏(&P)";
			this.menuItemTable_ParentRowsVisible.Click += new System.EventHandler(this.menuItemTable_ParentRowsVisible_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 2;
			this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemHelp_About});
			this.menuItemHelp.Text = "帮助(&H)";
			// 
			// menuItemHelp_About
			// 
			this.menuItemHelp_About.Index = 0;
			this.menuItemHelp_About.Text = "关于(&A)...";
			this.menuItemHelp_About.Click += new System.EventHandler(this.menuItemHelp_About_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "示例学籍离线档案 (*.stmpub)|*.stmpub|所有文件 (*.*)|*.*";
			this.openFileDialog.Title = "打开数据文件";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "示例学籍离线档案 (*.stmpub)|*.stmpub|所有文件 (*.*)|*.*";
			this.saveFileDialog.Title = "另存数据文件";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(632, 425);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.dataGridMain});
			this.Font = new System.Drawing.Font("SimSun", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "离线档案编辑工具";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.MenuStart += new System.EventHandler(this.MainForm_MenuStart);
			((System.ComponentModel.ISupportInitialize)(this.dataGridMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewCurrent)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark078)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark023489)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark0278)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewMark01569)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewSex)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewNation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewResitype)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewPolipresent)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewPromotype)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewTerm)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewPunishlevel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewAwardclass)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataViewAwardlevel)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread, for instance for the
		/// file dialogs.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Any exception that escapes the message loop is shown as a message box, and Main then
			// returns, which ends the program.
			try 
			{
				Application.Run(new MainForm());
			} 
			catch(Exception e) 
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// The three loaders are tried in a fixed order: basic, finish, appraise. Each one throws
		/// when the file's FileInfo marker is not its own, so the first loader whose marker matches
		/// wins. The user sees an error only when all three fail.
		/// </summary>
		private void LoadFile(string filePath)
		{
			try
			{
				// The empty catch blocks deliberately fall through to the next format; each loader
				// has already reset the state before rethrowing.
				LoadXBASFile(filePath);
				return;
			}
			catch
			{
			}
			try
			{
				LoadXFINFile(filePath);
				return;
			}
			catch
			{
			}
			try
			{
				LoadXAPPFile(filePath);
			}
			catch
			{
				// Reached only when the last loader also failed. The exception is rethrown so the
				// callers skip binding the grid, and they then swallow it.
				MessageBox.Show("错误的文件格式或文件已经遭到破坏。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw;
			}
		}

		/// <summary>
		/// Loads a basic-information file. On any failure it leaves the form unloaded and rethrows,
		/// which LoadFile uses as the signal to try the next format.
		/// </summary>
		private void LoadXBASFile(string filePath)
		{
			try
			{
				dsStuBase = new dsStuBase();
				// DiffGram mode restores each row's current and original values and its row state.
				// Edits that were pending in the file therefore survive a load and save round
				// trip.
				dsStuBase.ReadXml(filePath, XmlReadMode.DiffGram);
				// The format check reads FileType from the first FileInfo row. A file with no
				// FileInfo rows throws on Rows[0] and lands in the same catch as a marker
				// mismatch.
				if (dsStuBase.Tables["FileInfo"].Rows[0]["FileType"].ToString() != "Student Basic Infomation XML File")
				{
					throw new Exception();
				}

				// Top-level student rows can be edited but not added or deleted through the grid.
				dataViewCurrent.Table = dsStuBase.StudentBas;
				dataViewCurrent.AllowDelete = false;
				dataViewCurrent.AllowEdit = true;
				dataViewCurrent.AllowNew = false;

				// The DataGrid picks a table style by matching its MappingName to the table name.
				// These display names are exactly the MappingNames used in LoadXBASDataGridStyles,
				// so renaming is what applies those styles. The renamed relations supply the link
				// captions the grid shows for navigating to child rows.
				dsStuBase.Class.TableName = "班级";
				dsStuBase.StudentBas.TableName = "学生基本资料";
				dsStuBase.SocialRelation.TableName = "家庭成员";
				dsStuBase.Resume.TableName = "简历";
				dsStuBase.Relations["ClassStudent"].RelationName = "学生";
				dsStuBase.Relations["StudentSocialRelation"].RelationName = "家庭成员";
				dsStuBase.Relations["StudentResume"].RelationName = "简历";

				// The lookup views already used by the combo columns start reading this file's
				// code tables.
				dataViewSex.Table = dsStuBase.sex;
				dataViewNation.Table = dsStuBase.nation;
				dataViewResitype.Table = dsStuBase.resitype;
				dataViewPolipresent.Table = dsStuBase.polipresent;

				// The dataset is new on each load, so these handlers attach to fresh tables.
				// Changes and deletions in the student, family and resume tables all mark the file
				// modified; Class is not hooked.
				dsStuBase.StudentBas.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuBase.StudentBas.RowDeleted += new DataRowChangeEventHandler(SetModify);
				dsStuBase.SocialRelation.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuBase.SocialRelation.RowDeleted += new DataRowChangeEventHandler(SetModify);
				dsStuBase.Resume.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuBase.Resume.RowDeleted += new DataRowChangeEventHandler(SetModify);

				// State is committed only after every earlier step succeeded; a failure above
				// leaves it untouched until the catch resets it.
				filetypeCurrent = StuInfoFileType.XBAS;
				filepathCurrent = filePath;
				datasetCurrent = dsStuBase;
				bHasModify = false;
			}
			catch
			{
				// Returns the form to the unloaded state and disposes the partly loaded dataset,
				// then rethrows so LoadFile moves on.
				datasetCurrent = null;
				if (dsStuBase != null) dsStuBase.Dispose();
				dsStuBase = null;
				filetypeCurrent = StuInfoFileType.UNKNOWN;
				filepathCurrent = "";
				throw;
			}
		}

		/// <summary>
		/// Loads a finish-information file. It follows the same pattern and failure handling as
		/// LoadXBASFile, but with a single student table under Class.
		/// </summary>
		private void LoadXFINFile(string filePath)
		{
			try
			{
				dsStuFinish = new dsStuFinish();
				dsStuFinish.ReadXml(filePath, XmlReadMode.DiffGram);
				// Only the marker string differs from the other loaders, so a file accepted here
				// was rejected by the basic loader first.
				if (dsStuFinish.Tables["FileInfo"].Rows[0]["FileType"].ToString() != "Student Finish Infomation XML File")
				{
					throw new Exception();
				}

				dataViewCurrent.Table = dsStuFinish.StudentFin;
				dataViewCurrent.AllowDelete = false;
				dataViewCurrent.AllowEdit = true;
				dataViewCurrent.AllowNew = false;

				dsStuFinish.Class.TableName = "班级";
				dsStuFinish.StudentFin.TableName = "学生完成资料";
				dsStuFinish.Relations["ClassStudent"].RelationName = "学生";

				// Three views share the one mark table and differ only in the filters below. Each
				// grade column then offers a different subset of marks.
				dataViewMark078.Table = dsStuFinish.mark;
				dataViewMark0278.Table = dsStuFinish.mark;
				dataViewMark01569.Table = dsStuFinish.mark;
				dataViewPromotype.Table = dsStuFinish.promotype;
				// The filters are set after the Table assignment because they apply to the table
				// the view currently points at. For example, "id IN (0,1,5,6,9)" limits the
				// graduation mark combo to those five ids.
				dataViewMark078.RowFilter = "id IN (0,7,8)";
				dataViewMark0278.RowFilter = "id IN (0,2,7,8)";
				dataViewMark01569.RowFilter = "id IN (0,1,5,6,9)";

				dsStuFinish.StudentFin.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuFinish.StudentFin.RowDeleted += new DataRowChangeEventHandler(SetModify);

				// As in the other loaders, the file counts as loaded only from this point on.
				filetypeCurrent = StuInfoFileType.XFIN;
				filepathCurrent = filePath;
				datasetCurrent = dsStuFinish;
				bHasModify = false;
			}
			catch
			{
				datasetCurrent = null;
				if (dsStuFinish != null) dsStuFinish.Dispose();
				dsStuFinish = null;
				filetypeCurrent = StuInfoFileType.UNKNOWN;
				filepathCurrent = "";
				throw;
			}
		}

		/// <summary>
		/// Loads an appraisal file. Besides the shared steps, it sets a default term for new
		/// summary rows and a computed total-score column.
		/// </summary>
		private void LoadXAPPFile(string filePath)
		{
			try
			{
				dsStuAppraise = new dsStuAppraise();
				dsStuAppraise.ReadXml(filePath, XmlReadMode.DiffGram);
				if (dsStuAppraise.Tables["FileInfo"].Rows[0]["FileType"].ToString() != "Student Appraise Infomation XML File")
				{
					throw new Exception();
				}

				dataViewCurrent.Table = dsStuAppraise.StudentApp;
				dataViewCurrent.AllowDelete = false;
				// Unlike the other two loaders, AllowEdit is false here, so top-level student rows
				// cannot be edited through this view.
				dataViewCurrent.AllowEdit = false;
				dataViewCurrent.AllowNew = false;

				dsStuAppraise.Class.TableName = "班级";
				dsStuAppraise.StudentApp.TableName = "学生评价资料";
				dsStuAppraise.Summary.TableName = "学期总结";
				dsStuAppraise.Punish.TableName = "处分记录";
				dsStuAppraise.Award.TableName = "获奖记录";
				// The relation names become the captions of the grid's navigation links from a
				// student to that student's summaries, punishments and awards.
				dsStuAppraise.Relations["ClassStudent"].RelationName = "学生";
				dsStuAppraise.Relations["StudentSummary"].RelationName = "学期总结";
				dsStuAppraise.Relations["StudentPunish"].RelationName = "处分记录";
				dsStuAppraise.Relations["StudentAward"].RelationName = "获奖记录";

				// Only dataViewMark078 and dataViewMark023489 are repointed for this file type.
				// dataViewMark0278 and dataViewMark01569 are left as they are.
				dataViewMark078.Table = dsStuAppraise.mark;
				dataViewMark023489.Table = dsStuAppraise.mark;
				dataViewTerm.Table = dsStuAppraise.Term;
				dataViewPunishlevel.Table = dsStuAppraise.punishlevel;
				dataViewAwardclass.Table = dsStuAppraise.awardclass;
				dataViewAwardlevel.Table = dsStuAppraise.awardlevel;
				dataViewMark078.RowFilter = "id IN (0,7,8)";
				dataViewMark023489.RowFilter = "id IN (0,2,3,4,8,9)";

				// New summary rows default their TermID to the first Term row. When the Term table
				// is empty, the step is skipped and the column keeps its existing default.
				if (dsStuAppraise.Term.Count > 0)
				{
					dsStuAppraise.Summary.Columns["TermID"].DefaultValue = dsStuAppraise.Term[0]["TermID"];
				}

				// Changes or deletions in any of the four editable tables set bHasModify through
				// SetModify.
				dsStuAppraise.StudentApp.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.StudentApp.RowDeleted += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.Summary.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.Summary.RowDeleted += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.Punish.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.Punish.RowDeleted += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.Award.RowChanged += new DataRowChangeEventHandler(SetModify);
				dsStuAppraise.Award.RowDeleted += new DataRowChangeEventHandler(SetModify);

				// TotalSco is computed by ADO.NET from the thirteen score columns, and ISNULL
				// makes a missing score count as 0. For example, ChineseSco 90 and MathsSco 85
				// with every other score null give a TotalSco of 175.
				dsStuAppraise.Summary.TotalScoColumn.Expression = "ISNULL(PoliticsSco, 0) + ISNULL(ChineseSco, 0) + ISNULL(MathsSco, 0) + ISNULL(ForeLangSco, 0) + ISNULL(PhysicsSco, 0) + ISNULL(ChemistrySco, 0) + ISNULL(BiologySco, 0) + ISNULL(HistorySco, 0) + ISNULL(GeographySco, 0) + ISNULL(MusicSco, 0) + ISNULL(ArtSco, 0) + ISNULL(PESco, 0) + ISNULL(SkillSco, 0)";

				// The fields are assigned last, so a failure anywhere above leaves filetypeCurrent
				// at UNKNOWN.
				filetypeCurrent = StuInfoFileType.XAPP;
				filepathCurrent = filePath;
				datasetCurrent = dsStuAppraise;
				bHasModify = false;
			}
			catch
			{
				datasetCurrent = null;
				if (dsStuAppraise != null) dsStuAppraise.Dispose();
				dsStuAppraise = null;
				filetypeCurrent = StuInfoFileType.UNKNOWN;
				filepathCurrent = "";
				throw;
			}

		}

		/// <summary>
		/// Column styles need property descriptors from real typed tables, so throwaway empty
		/// datasets are created just for that. They are disposed and nulled afterwards; the styles
		/// survive in the grid.
		/// </summary>
		private void LoadALLDataGridStyles()
		{
			// The datasets are created before any style builder runs, because each builder
			// dereferences its own dataset field.
			dsStuFinish = new dsStuFinish();
			dsStuBase = new dsStuBase();
			dsStuAppraise = new dsStuAppraise();
			LoadXFINDataGridStyles();
			LoadXBASDataGridStyles();
			LoadXAPPDataGridStyles();
			// The fields are nulled again so that Dispose, and the failure paths of the loaders,
			// do not treat these throwaway datasets as a loaded file.
			dsStuFinish.Dispose();
			dsStuBase.Dispose();
			dsStuAppraise.Dispose();
			dsStuFinish = null;
			dsStuBase = null;
			dsStuAppraise = null;
		}

		/// <summary>
		/// Builds three table styles, for the student, family-member and resume tables. Each
		/// MappingName has to equal the display TableName that LoadXBASFile sets, and each column
		/// MappingName has to equal a real column name, or the grid falls back to default columns.
		/// </summary>
		private void LoadXBASDataGridStyles()
		{
			DataGridTableStyle tableStyle1 = new DataGridTableStyle();
			DataGridColumnStyle columnStyle;
			DataGridExtensions.DataGridComboBoxColumnStyle comboBoxColumnStyle;

			// The binding manager for the typed table exposes one PropertyDescriptor per column.
			// The text and bool column styles take these to learn the column's type and
			// formatting.
			PropertyDescriptorCollection pdc1 = this.BindingContext[dsStuBase.StudentBas].GetItemProperties();

			// Must match the student table's display name set by LoadXBASFile; SaveFile restores
			// that same name after each save.
			tableStyle1.MappingName = "学生基本资料";
			
			columnStyle = new DataGridTextBoxColumn(pdc1["StuNo"]);
			columnStyle.MappingName = "StuNo";
			columnStyle.HeaderText = "学号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Name"]);
			columnStyle.MappingName = "Name";
			columnStyle.HeaderText = "姓名";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["PreName"]);
			columnStyle.MappingName = "PreName";
			columnStyle.HeaderText = "曾用名";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// The combo column stores the id value in the row but shows the matching text from
			// dataViewSex. NullText "" makes a DBNull cell look blank.
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "Sex";
			comboBoxColumnStyle.HeaderText = "性别";
			comboBoxColumnStyle.DataSource = dataViewSex;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Birthday"]);
			columnStyle.MappingName = "Birthday";
			columnStyle.HeaderText = "出生日期";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// With AllowNull false, the check box toggles only between true and false and never
			// enters the DBNull state.
			columnStyle = new DataGridBoolColumn(pdc1["IsDeformity"]);
			columnStyle.MappingName = "IsDeformity";
			columnStyle.HeaderText = "残疾";
			((DataGridBoolColumn)columnStyle).AllowNull = false;
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridBoolColumn(pdc1["IsPoor"]);
			columnStyle.MappingName = "IsPoor";
			columnStyle.HeaderText = "贫困";
			((DataGridBoolColumn)columnStyle).AllowNull = false;
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["IDCard"]);
			columnStyle.MappingName = "IDCard";
			columnStyle.HeaderText = "身份证号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "Nation";
			comboBoxColumnStyle.HeaderText = "民族";
			comboBoxColumnStyle.DataSource = dataViewNation;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["NativePlace"]);
			columnStyle.MappingName = "NativePlace";
			columnStyle.HeaderText = "籍贯";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "ResiType";
			comboBoxColumnStyle.HeaderText = "户口类别";
			comboBoxColumnStyle.DataSource = dataViewResitype;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["ResiAddr"]);
			columnStyle.MappingName = "ResiAddr";
			columnStyle.HeaderText = "户口所在";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["HomePhone"]);
			columnStyle.MappingName = "HomePhone";
			columnStyle.HeaderText = "住宅电话";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["HomeAddr"]);
			columnStyle.MappingName = "HomeAddr";
			columnStyle.HeaderText = "家庭住址";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["PostCode"]);
			columnStyle.MappingName = "PostCode";
			columnStyle.HeaderText = "邮政编码";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["FamilyOrigin"]);
			columnStyle.MappingName = "FamilyOrigin";
			columnStyle.HeaderText = "家庭出身";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["PoliType"]);
			columnStyle.MappingName = "PoliType";
			columnStyle.HeaderText = "本人成分";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PoliPresent";
			comboBoxColumnStyle.HeaderText = "政治面貌";
			comboBoxColumnStyle.DataSource = dataViewPolipresent;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["SpecExplain"]);
			columnStyle.MappingName = "SpecExplain";
			columnStyle.HeaderText = "特殊说明";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["YLState"]);
			columnStyle.MappingName = "YLState";
			columnStyle.HeaderText = "入团情况";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["EnrolDate"]);
			columnStyle.MappingName = "EnrolDate";
			columnStyle.HeaderText = "入校日期";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["GraduSchool"]);
			columnStyle.MappingName = "GraduSchool";
			columnStyle.HeaderText = "毕业学校";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["PreGraduCode"]);
			columnStyle.MappingName = "PreGraduCode";
			columnStyle.HeaderText = "原毕业证号";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["PreFinCode"]);
			columnStyle.MappingName = "PreFinCode";
			columnStyle.HeaderText = "原完成证号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridBoolColumn(pdc1["IsLodger"]);
			columnStyle.MappingName = "IsLodger";
			columnStyle.HeaderText = "借读";
			((DataGridBoolColumn)columnStyle).AllowNull = false;
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["StrongSuit"]);
			columnStyle.MappingName = "StrongSuit";
			columnStyle.HeaderText = "特长";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["EnrolSco"]);
			columnStyle.MappingName = "EnrolSco";
			columnStyle.HeaderText = "入校分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// The grid uses this style whenever the table it is showing is named like this
			// MappingName, including after navigating through a relation.
			dataGridMain.TableStyles.Add(tableStyle1);


			// A fresh style object is needed for each table. pdc1 is refetched from the
			// SocialRelation table so the descriptors match its columns.
			tableStyle1 = new DataGridTableStyle();
			pdc1 = this.BindingContext[dsStuBase.SocialRelation].GetItemProperties();

			tableStyle1.MappingName = "家庭成员";

			columnStyle = new DataGridTextBoxColumn(pdc1["Name"]);
			columnStyle.MappingName = "Name";
			columnStyle.HeaderText = "姓名";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Appellation"]);
			columnStyle.MappingName = "Appellation";
			columnStyle.HeaderText = "称谓";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Age"]);
			columnStyle.MappingName = "Age";
			columnStyle.HeaderText = "年龄";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Unit"]);
			columnStyle.MappingName = "Unit";
			columnStyle.HeaderText = "工作单位";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Position"]);
			columnStyle.MappingName = "Position";
			columnStyle.HeaderText = "职务";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Phone"]);
			columnStyle.MappingName = "Phone";
			columnStyle.HeaderText = "电话";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// Uses the same political-status lookup view as the student table, so both combos list
			// the same codes.
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PoliPresent";
			comboBoxColumnStyle.HeaderText = "政治面貌";
			comboBoxColumnStyle.DataSource = dataViewPolipresent;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Income"]);
			columnStyle.MappingName = "Income";
			columnStyle.HeaderText = "经济收入";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Relation"]);
			columnStyle.MappingName = "Relation";
			columnStyle.HeaderText = "关系如何";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			dataGridMain.TableStyles.Add(tableStyle1);


			// Style for resume rows, which are reached from a student row through the renamed
			// resume relation.
			tableStyle1 = new DataGridTableStyle();
			pdc1 = this.BindingContext[dsStuBase.Resume].GetItemProperties();

			tableStyle1.MappingName = "简历";
			
			columnStyle = new DataGridTextBoxColumn(pdc1["BeginDate"]);
			columnStyle.MappingName = "BeginDate";
			columnStyle.HeaderText = "开始日期";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["EndDate"]);
			columnStyle.MappingName = "EndDate";
			columnStyle.HeaderText = "终止日期";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Unit"]);
			columnStyle.MappingName = "Unit";
			columnStyle.HeaderText = "就读学校";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Position"]);
			columnStyle.MappingName = "Position";
			columnStyle.HeaderText = "职务";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["AwardAndPunish"]);
			columnStyle.MappingName = "AwardAndPunish";
			columnStyle.HeaderText = "奖惩说明";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Attestor"]);
			columnStyle.MappingName = "Attestor";
			columnStyle.HeaderText = "证明人";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			dataGridMain.TableStyles.Add(tableStyle1);
		}

		/// <summary>
		/// Builds the single style for finish-information students. Most subject marks use the
		/// 0/7/8 subset; PE and the graduation mark use the other two filtered views.
		/// </summary>
		private void LoadXFINDataGridStyles() 
		{
			DataGridTableStyle tableStyle1 = new DataGridTableStyle();
			DataGridColumnStyle columnStyle;
			DataGridExtensions.DataGridComboBoxColumnStyle comboBoxColumnStyle;

			// The descriptors come from the temporary dataset created by LoadALLDataGridStyles,
			// which has the same schema as the datasets loaded later.
			PropertyDescriptorCollection pdc1 = this.BindingContext[dsStuFinish.StudentFin].GetItemProperties();

			tableStyle1.MappingName = "学生完成资料";
			
			columnStyle = new DataGridTextBoxColumn(pdc1["StuNo"]);
			columnStyle.MappingName = "StuNo";
			columnStyle.HeaderText = "学号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Name"]);
			columnStyle.MappingName = "Name";
			columnStyle.HeaderText = "姓名";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// A plain two-state check box, with no null state.
			columnStyle = new DataGridBoolColumn(pdc1["IsGraduated"]);
			columnStyle.MappingName = "IsGraduated";
			columnStyle.HeaderText = "已毕业";
			((DataGridBoolColumn)columnStyle).AllowNull = false;
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["GraduCode"]);
			columnStyle.MappingName = "GraduCode";
			columnStyle.HeaderText = "毕业证号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["FinCode"]);
			columnStyle.MappingName = "FinCode";
			columnStyle.HeaderText = "完成证号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PoliticsMark";
			comboBoxColumnStyle.HeaderText = "政治/品德";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "ChineseMark";
			comboBoxColumnStyle.HeaderText = "语文成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "MathsMark";
			comboBoxColumnStyle.HeaderText = "数学成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "ForeLangMark";
			comboBoxColumnStyle.HeaderText = "外语成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PhysicsMark";
			comboBoxColumnStyle.HeaderText = "物理成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "ChemistryMark";
			comboBoxColumnStyle.HeaderText = "化学成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "BiologyMark";
			comboBoxColumnStyle.HeaderText = "生物成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "HistoryMark";
			comboBoxColumnStyle.HeaderText = "历史成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "GeographyMark";
			comboBoxColumnStyle.HeaderText = "地理成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "MusicMark";
			comboBoxColumnStyle.HeaderText = "音乐成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "ArtMark";
			comboBoxColumnStyle.HeaderText = "美术成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PEMark";
			comboBoxColumnStyle.HeaderText = "体育成绩";
			// PE marks use the view filtered to ids 0, 2, 7 and 8, so this one column also offers
			// id 2.
			comboBoxColumnStyle.DataSource = dataViewMark0278;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "SkillMark";
			comboBoxColumnStyle.HeaderText = "劳技/劳动";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "GraduMark";
			comboBoxColumnStyle.HeaderText = "毕业成绩";
			// The graduation mark uses the view filtered to ids 0, 1, 5, 6 and 9, which is
			// disjoint from the other mark sets apart from 0.
			comboBoxColumnStyle.DataSource = dataViewMark01569;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["GraduSco"]);
			columnStyle.MappingName = "GraduSco";
			columnStyle.HeaderText = "毕业分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// The list of options comes from dataViewPromotype, which LoadXFINFile points at this
			// file's promotype table.
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PromoType";
			comboBoxColumnStyle.HeaderText = "升学类型";
			comboBoxColumnStyle.DataSource = dataViewPromotype;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["PromoTo"]);
			columnStyle.MappingName = "PromoTo";
			columnStyle.HeaderText = "升学去向";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["PromoSco"]);
			columnStyle.MappingName = "PromoSco";
			columnStyle.HeaderText = "升学分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			dataGridMain.TableStyles.Add(tableStyle1);
		}

		/// <summary>
		/// Builds four styles: students (number and name only), term summaries, punishments and
		/// awards. Their MappingNames match the display names LoadXAPPFile gives the tables.
		/// </summary>
		private void LoadXAPPDataGridStyles()
		{
			DataGridTableStyle tableStyle1 = new DataGridTableStyle();
			DataGridColumnStyle columnStyle;
			DataGridExtensions.DataGridComboBoxColumnStyle comboBoxColumnStyle;

			PropertyDescriptorCollection pdc1 = this.BindingContext[dsStuAppraise.StudentApp].GetItemProperties();

			tableStyle1.MappingName = "学生评价资料";
			
			columnStyle = new DataGridTextBoxColumn(pdc1["StuNo"]);
			columnStyle.MappingName = "StuNo";
			columnStyle.HeaderText = "学号";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Name"]);
			columnStyle.MappingName = "Name";
			columnStyle.HeaderText = "姓名";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			dataGridMain.TableStyles.Add(tableStyle1);

			tableStyle1 = new DataGridTableStyle();

			pdc1 = this.BindingContext[dsStuAppraise.Summary].GetItemProperties();

			tableStyle1.MappingName = "学期总结";
			
			// Unlike the other combos, this one shows the Term table's Name and stores its TermID,
			// so the default TermID set at load appears here as that term's name.
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "TermID";
			comboBoxColumnStyle.HeaderText = "学期";
			comboBoxColumnStyle.DataSource = dataViewTerm;
			comboBoxColumnStyle.DisplayMember = "Name";
			comboBoxColumnStyle.ValueMember = "TermID";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "ConductMark";
			comboBoxColumnStyle.HeaderText = "品行成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "PEMark";
			comboBoxColumnStyle.HeaderText = "体育成绩";
			// PE in the appraisal summary uses the 0/2/3/4/8/9 subset, while conduct and vision
			// use 0/7/8.
			comboBoxColumnStyle.DataSource = dataViewMark023489;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "VisionMark";
			comboBoxColumnStyle.HeaderText = "视力成绩";
			comboBoxColumnStyle.DataSource = dataViewMark078;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["PoliticsSco"]);
			columnStyle.MappingName = "PoliticsSco";
			columnStyle.HeaderText = "政治/品德";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["ChineseSco"]);
			columnStyle.MappingName = "ChineseSco";
			columnStyle.HeaderText = "语文分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["MathsSco"]);
			columnStyle.MappingName = "MathsSco";
			columnStyle.HeaderText = "数学分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["ForeLangSco"]);
			columnStyle.MappingName = "ForeLangSco";
			columnStyle.HeaderText = "外语分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["PhysicsSco"]);
			columnStyle.MappingName = "PhysicsSco";
			columnStyle.HeaderText = "物理分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["ChemistrySco"]);
			columnStyle.MappingName = "ChemistrySco";
			columnStyle.HeaderText = "化学分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["BiologySco"]);
			columnStyle.MappingName = "BiologySco";
			columnStyle.HeaderText = "生物分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["HistorySco"]);
			columnStyle.MappingName = "HistorySco";
			columnStyle.HeaderText = "历史分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["GeographySco"]);
			columnStyle.MappingName = "GeographySco";
			columnStyle.HeaderText = "地理分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["MusicSco"]);
			columnStyle.MappingName = "MusicSco";
			columnStyle.HeaderText = "音乐分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["ArtSco"]);
			columnStyle.MappingName = "ArtSco";
			columnStyle.HeaderText = "美术分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["PESco"]);
			columnStyle.MappingName = "PESco";
			columnStyle.HeaderText = "体育分数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["SkillSco"]);
			columnStyle.MappingName = "SkillSco";
			columnStyle.HeaderText = "劳技/劳动";
			tableStyle1.GridColumnStyles.Add(columnStyle);

			// Read-only because the loader gives TotalSco an Expression, and ADO.NET does not
			// allow values to be written into expression columns.
			columnStyle = new DataGridTextBoxColumn(pdc1["TotalSco"]);
			columnStyle.MappingName = "TotalSco";
			columnStyle.HeaderText = "总分";
			columnStyle.ReadOnly = true;
			tableStyle1.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn(pdc1["Position"]);
			columnStyle.MappingName = "Position";
			columnStyle.HeaderText = "职务";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["ExtrGroup"]);
			columnStyle.MappingName = "ExtrGroup";
			columnStyle.HeaderText = "课外小组";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Comment"]);
			columnStyle.MappingName = "Comment";
			columnStyle.HeaderText = "评语";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["SickLeave"]);
			columnStyle.MappingName = "SickLeave";
			columnStyle.HeaderText = "病假次数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["AffaLeave"]);
			columnStyle.MappingName = "AffaLeave";
			columnStyle.HeaderText = "事假次数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Truancy"]);
			columnStyle.MappingName = "Truancy";
			columnStyle.HeaderText = "旷课次数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Late"]);
			columnStyle.MappingName = "Late";
			columnStyle.HeaderText = "迟到次数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["LeaveEarly"]);
			columnStyle.MappingName = "LeaveEarly";
			columnStyle.HeaderText = "早退次数";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			dataGridMain.TableStyles.Add(tableStyle1);

			tableStyle1 = new DataGridTableStyle();

			pdc1 = this.BindingContext[dsStuAppraise.Punish].GetItemProperties();

			// This style and the award style map the display names of the two child tables reached
			// from a student.
			tableStyle1.MappingName = "处分记录";
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Date"]);
			columnStyle.MappingName = "Date";
			columnStyle.HeaderText = "处分日期";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "Level";
			comboBoxColumnStyle.HeaderText = "处分方式";
			comboBoxColumnStyle.DataSource = dataViewPunishlevel;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Reason"]);
			columnStyle.MappingName = "Reason";
			columnStyle.HeaderText = "处分原因";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			dataGridMain.TableStyles.Add(tableStyle1);

			tableStyle1 = new DataGridTableStyle();

			pdc1 = this.BindingContext[dsStuAppraise.Award].GetItemProperties();

			tableStyle1.MappingName = "获奖记录";
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Date"]);
			columnStyle.MappingName = "Date";
			columnStyle.HeaderText = "获奖日期";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			// Award rows have two combos: the award class and the award level.
			comboBoxColumnStyle.MappingName = "Class";
			comboBoxColumnStyle.HeaderText = "获奖类别";
			comboBoxColumnStyle.DataSource = dataViewAwardclass;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);
			
			comboBoxColumnStyle = new DataGridExtensions.DataGridComboBoxColumnStyle();
			comboBoxColumnStyle.MappingName = "Level";
			comboBoxColumnStyle.HeaderText = "获奖级别";
			comboBoxColumnStyle.DataSource = dataViewAwardlevel;
			comboBoxColumnStyle.DisplayMember = "text";
			comboBoxColumnStyle.ValueMember = "id";
			comboBoxColumnStyle.NullText = "";
			tableStyle1.GridColumnStyles.Add(comboBoxColumnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Content"]);
			columnStyle.MappingName = "Content";
			columnStyle.HeaderText = "简要说明";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn(pdc1["Tutor"]);
			columnStyle.MappingName = "Tutor";
			columnStyle.HeaderText = "辅导老师";
			tableStyle1.GridColumnStyles.Add(columnStyle);
			
			dataGridMain.TableStyles.Add(tableStyle1);
		}

		/// <summary>
		/// Drops the loaded file without any prompt; the callers ask about saving first. The grid
		/// is unbound before the dataset is disposed so it no longer shows or edits that data. With
		/// filetypeCurrent at UNKNOWN the switch does nothing.
		/// </summary>
		private void CloseFile()
		{
			dataGridMain.SetDataBinding(null, "");
			datasetCurrent = null;
			switch (filetypeCurrent)
			{
				case StuInfoFileType.XBAS:
					dsStuBase.Dispose();
					dsStuBase = null;
					break;
				case StuInfoFileType.XFIN:
					dsStuFinish.Dispose();
					dsStuFinish = null;
					break;
				case StuInfoFileType.XAPP:
					dsStuAppraise.Dispose();
					dsStuAppraise = null;
					break;
			}
			// Resetting these makes the menus disabled and stops Save from acting until the next
			// load.
			filepathCurrent = "";
			filetypeCurrent = StuInfoFileType.UNKNOWN;
			bHasModify = false;
		}

		/// <summary>
		/// Writes the loaded dataset to filePath as a DiffGram. The tables take their schema names
		/// only for the duration of the write, so the written element names match the ones read at
		/// load. The finally block puts the display names back on success or failure, keeping the
		/// grid styles matched. A failure is shown and rethrown so callers can fall back to Save
		/// As.
		/// </summary>
		private void SaveFile(string filePath)
		{
			try
			{
				// Only table names are switched here; relation names keep the display values that
				// the loader gave them.
				switch (filetypeCurrent)
				{
					case StuInfoFileType.XBAS:
						dsStuBase.Class.TableName = "Class";
						dsStuBase.StudentBas.TableName = "StudentBas";
						dsStuBase.SocialRelation.TableName = "SocialRelation";
						dsStuBase.Resume.TableName = "Resume";
						break;
					case StuInfoFileType.XFIN:
						dsStuFinish.Class.TableName = "Class";
						dsStuFinish.StudentFin.TableName = "StudentFin";
						break;
					case StuInfoFileType.XAPP:
						dsStuAppraise.Class.TableName = "Class";
						dsStuAppraise.StudentApp.TableName = "StudentApp";
						dsStuAppraise.Summary.TableName = "Summary";
						dsStuAppraise.Punish.TableName = "Punish";
						dsStuAppraise.Award.TableName = "Award";
						break;
				}

				// datasetCurrent is the same dataset renamed above, so the write sees the schema
				// names.
				datasetCurrent.WriteXml(filePath, XmlWriteMode.DiffGram);

				// Reached only after a successful write. Saving under a new name makes that the
				// current path.
				filepathCurrent = filePath;
				bHasModify = false;
			}
			catch (Exception e)
			{
				// Shows the error and rethrows it, which is how Save and the prompts know to offer
				// Save As.
				MessageBox.Show(e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				throw e;
			}
			finally
			{
				// Runs even after the rethrow, so the table names shown in the grid stay in step
				// with the table styles.
				switch (filetypeCurrent)
				{
					case StuInfoFileType.XBAS:
						dsStuBase.Class.TableName = "班级";
						dsStuBase.StudentBas.TableName = "学生基本资料";
						dsStuBase.SocialRelation.TableName = "家庭成员";
						dsStuBase.Resume.TableName = "简历";
						break;
					case StuInfoFileType.XFIN:
						dsStuFinish.Class.TableName = "班级";
						dsStuFinish.StudentFin.TableName = "学生完成资料";
						break;
					case StuInfoFileType.XAPP:
						dsStuAppraise.Class.TableName = "班级";
						dsStuAppraise.StudentApp.TableName = "学生评价资料";
						dsStuAppraise.Summary.TableName = "学期总结";
						dsStuAppraise.Punish.TableName = "处分记录";
						dsStuAppraise.Award.TableName = "获奖记录";
						break;
				}
			}
		}

		/// <summary>
		/// A cancelled dialog becomes an exception, so callers can treat "user cancelled" the same
		/// way as a failed save.
		/// </summary>
		private void SaveAsFile()
		{
			// Pre-fills the dialog with the current path so that Save As defaults to overwriting
			// it.
			saveFileDialog.FileName = filepathCurrent;
			if (saveFileDialog.ShowDialog() != DialogResult.OK) throw new Exception();
			SaveFile(saveFileDialog.FileName);
		}

		/// <summary>
		/// Before opening, a loaded file has its pending edit committed, and an error there aborts
		/// the open. If there are unsaved changes, Yes saves (falling back to Save As, and aborting
		/// the open if both fail), No discards them, and Cancel aborts. The old file is closed
		/// before the open dialog appears.
		/// </summary>
		private void menuItemFile_Open_Click(object sender, System.EventArgs e)
		{
			if (filetypeCurrent != StuInfoFileType.UNKNOWN)
			{
				try
				{
					EndCurrentEdit();
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// Checked only after EndCurrentEdit, so an edit committed just now also counts as
				// a change.
				if (bHasModify)
				{
					DialogResult res = MessageBox.Show("打开新文件前需要保存当前文件吗？", this.Text,
						MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					switch (res)
					{
						case DialogResult.Yes:
							try
							{
								SaveFile(filepathCurrent);
							}
							catch
							{
								// A save to the current path can fail, for instance if the file is
								// read-only. The user then gets Save As; cancelling it, or failing
								// again, aborts the whole open.
								try
								{
									SaveAsFile();
								}
								catch
								{
									return;
								}
							}
							break;
						case DialogResult.Cancel:
							return;
					}
				}
			}
			// Runs even when nothing was loaded, where it only resets state. Cancelling the dialog
			// that follows leaves the form with no file open.
			CloseFile();
			if (openFileDialog.ShowDialog() != DialogResult.OK) return;
			try
			{
				// Binding happens only if LoadFile returned normally. A load failure has already
				// shown its message and left the grid unbound; the exception is swallowed here.
				LoadFile(openFileDialog.FileName);
				dataGridMain.SetDataBinding(dataViewCurrent, "");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Ignored when nothing is loaded. Otherwise the current cell's edit is committed, then the
		/// user picks a target; cancelling or a failed write is swallowed, because SaveFile has
		/// already reported any error.
		/// </summary>
		private void menuItemFile_SaveAs_Click(object sender, System.EventArgs e)
		{
			if (filetypeCurrent == StuInfoFileType.UNKNOWN) return;
			try
			{
				EndCurrentEdit();
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			try
			{
				SaveAsFile();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes only when bHasModify is set, so a Save with no changes does nothing. If writing
		/// to the current path fails, the user is offered Save As instead.
		/// </summary>
		private void menuItemFile_Save_Click(object sender, System.EventArgs e)
		{
			if (filetypeCurrent == StuInfoFileType.UNKNOWN) return;
			try
			{
				EndCurrentEdit();
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (bHasModify)
			{
				try
				{
					SaveFile(filepathCurrent);
				}
				catch
				{
					try
					{
						SaveAsFile();
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Goes through the normal closing path, so MainForm_Closing still asks about unsaved
		/// changes.
		/// </summary>
		private void menuItemFile_Exit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Shown modally; the form object is not disposed or reused here.
		/// </summary>
		private void menuItemHelp_About_Click(object sender, System.EventArgs e)
		{
			AboutForm aboutForm = new AboutForm();
			aboutForm.ShowDialog();
		}

		/// <summary>
		/// Returns the grid from a child table, reached through a relation link, to its parent.
		/// </summary>
		private void menuItemTable_Back_Click(object sender, System.EventArgs e)
		{
			dataGridMain.NavigateBack();
		}

		/// <summary>
		/// Toggles the band that shows the parent row above child rows; MainForm_MenuStart updates
		/// the menu caption to match.
		/// </summary>
		private void menuItemTable_ParentRowsVisible_Click(object sender, System.EventArgs e)
		{
			dataGridMain.ParentRowsVisible = !dataGridMain.ParentRowsVisible;
		}

		/// <summary>
		/// Runs before the form closes and can veto it through e.Cancel. If committing the current
		/// edit fails, Cancel is set but the save prompt still follows. No then sets Cancel back to
		/// false and closing goes ahead, Cancel keeps the form open, and Yes saves with the same
		/// Save As fallback, vetoing the close only if both fail.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (filetypeCurrent != StuInfoFileType.UNKNOWN)
			{
				try
				{
					EndCurrentEdit();
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel = true;
				}
				// With no unsaved changes, no prompt appears and e.Cancel keeps whatever the edit
				// step left.
				if (bHasModify)
				{
					DialogResult res = MessageBox.Show("关闭程序前需要保存当前文件吗？", this.Text,
						MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					switch (res)
					{
						case DialogResult.Yes:
							try
							{
								SaveFile(filepathCurrent);
							}
							catch
							{
								try
								{
									SaveAsFile();
								}
								catch
								{
									e.Cancel = true;
									return;
								}
							}
							// A successful save leaves e.Cancel unchanged, so closing goes ahead
							// unless the edit commit above already cancelled it.
							break;
						case DialogResult.No:
							e.Cancel = false;
							return;
						case DialogResult.Cancel:
							e.Cancel = true;
							return;
					}
				}
			}
		}

		/// <summary>
		/// Shared handler for the RowChanged and RowDeleted events of every hooked table; the event
		/// details are ignored and any change counts.
		/// </summary>
		private void SetModify(object sender, System.Data.DataRowChangeEventArgs e)
		{
			bHasModify = true;
		}

		/// <summary>
		/// Registers the file association, applies the button style, then opens a file passed on
		/// the command line. GetCommandLineArgs()[0] is the program path, so a Length above 1 means
		/// an argument, such as the path that the registered open command supplies as "%1".
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			RegistFile();
			SetButtonFlatStyleToSystem(this);
			if (Environment.GetCommandLineArgs().Length > 1)
			{
				try
				{
					// As with the Open menu, a load failure has already been reported by LoadFile,
					// and the grid is simply left unbound.
					LoadFile(Environment.GetCommandLineArgs()[1]);
					dataGridMain.SetDataBinding(dataViewCurrent, "");
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Wired to the form's MenuStart and to the Popup events of the File and Table menus, so
		/// item states are refreshed each time a menu opens. Save, Save As and both Table items are
		/// enabled only while a file is loaded.
		/// </summary>
		private void MainForm_MenuStart(object sender, System.EventArgs e)
		{
			menuItemFile_Save.Enabled = filetypeCurrent == StuInfoFileType.UNKNOWN ? false : true;
			menuItemFile_SaveAs.Enabled = filetypeCurrent == StuInfoFileType.UNKNOWN ? false : true;
			menuItemTable_Back.Enabled = filetypeCurrent == StuInfoFileType.UNKNOWN ? false : true;
			menuItemTable_ParentRowsVisible.Enabled = filetypeCurrent == StuInfoFileType.UNKNOWN ? false : true;
			// The caption offers the opposite of the current state: it reads "hide" while parent
			// rows are visible.
			menuItemTable_ParentRowsVisible.Text = dataGridMain.ParentRowsVisible ? "隐藏父行栏(&P)" : "显示父行栏(&P)";
		}

		/// <summary>
		/// Commits whatever the user is typing in the current cell to the DataRow, then ends the
		/// row's edit. A brand-new row that is still Detached is added to its table so that it
		/// counts as data and gets saved. Exceptions, such as a constraint violation, reach the
		/// callers, which show them and abort.
		/// </summary>
		private void EndCurrentEdit()
		{
			// The row number is read before the other lookups; EndEdit on the grid needs it
			// together with the column style.
			int rowno = dataGridMain.CurrentCell.RowNumber;
			DataGridColumnStyle columnStyle = GetCurrentGridColumnStyle();
			DataRow row = GetCurrentDataRow();
			// When nothing is bound, or no style matches the current table, both helpers return
			// null and there is nothing to commit.
			if (row != null && columnStyle != null)
			{
				// With shouldAbort false, the edit is committed rather than discarded, so the
				// cell's text is pushed into the row.
				dataGridMain.EndEdit(columnStyle, rowno, false);
				row.EndEdit();
				if (row.RowState == DataRowState.Detached)
				{
					row.Table.Rows.Add(row);
				}
			}
		}

		/// <summary>
		/// Finds the column style under the current cell by looking up the table style under the
		/// current row's table name, which is the display name, and then indexing by column number.
		/// It returns null on any failure, such as no bound data or no matching style.
		/// </summary>
		private DataGridColumnStyle GetCurrentGridColumnStyle()
		{
			try
			{
				string TableName = GetCurrentDataRow().Table.TableName;
				int ColumnNumber = dataGridMain.CurrentCell.ColumnNumber;
				return dataGridMain.TableStyles[TableName].GridColumnStyles[ColumnNumber];
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Asks the binding manager for the grid's current DataSource and DataMember for its
		/// current item, which for a bound DataView is a DataRowView. It returns null when nothing
		/// is bound or the current item cannot be cast.
		/// </summary>
		private DataRow GetCurrentDataRow()
		{
			try
			{
				return ((DataRowView)this.BindingContext[dataGridMain.DataSource, dataGridMain.DataMember].Current).Row;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Walks the whole child-control tree and sets the flat style on the buttons it finds. The
		/// BaseType test matches only types that derive directly from ButtonBase, such as Button,
		/// CheckBox and RadioButton, and not deeper subclasses.
		/// </summary>
		private static void RecursivelySetButtonFlatStyle(Control control, FlatStyle style)
		{
			for (int i=0;i<control.Controls.Count;i++)
			{
				if (control.Controls[i].GetType().BaseType == typeof(ButtonBase))
				{
					((ButtonBase)control.Controls[i]).FlatStyle = style;
				}
				if (control.Controls.Count > 0)
				{
					// Recurses into every child, so buttons nested inside panels or group boxes
					// are reached too.
					RecursivelySetButtonFlatStyle(control.Controls[i], style);
				}
			}
		}

		/// <summary>
		/// Sets buttons to FlatStyle.System so the operating system draws them. This happens only
		/// if the major version is above 4, the minor version is above 0, and a manifest file sits
		/// next to the executable. For example, version 5.1 passes and 5.0 does not. The single
		/// &amp; operators evaluate all three tests, including the file check.
		/// </summary>
		public static void SetButtonFlatStyleToSystem(Control control)
		{
			if (Environment.OSVersion.Version.Major > 4 & Environment.OSVersion.Version.Minor > 0 
				& System.IO.File.Exists(Application.ExecutablePath + ".manifest"))
			{
				// The top-level children are handled here, and the recursive helper then covers
				// their descendants.
				for (int i=0;i<control.Controls.Count;i++)
				{
					if (control.Controls[i].GetType().BaseType == typeof(ButtonBase))
					{
						((ButtonBase)control.Controls[i]).FlatStyle = System.Windows.Forms.FlatStyle.System;
					}
					RecursivelySetButtonFlatStyle(control.Controls[i], System.Windows.Forms.FlatStyle.System);
				}
			}
		}

		/// <summary>
		/// Registers the ".stmpub" extension under HKEY_CLASSES_ROOT on every start. It writes a
		/// ProgID key with a description, a default "open" verb with its menu caption, and a
		/// command that launches this executable with the chosen file as a quoted "%1" argument.
		/// The extension then maps to that ProgID. Any failure, for example no write access to the
		/// registry, is swallowed so that the form still opens.
		/// </summary>
		private void RegistFile()
		{
			try
			{
				RegistryKey rk_root = Registry.ClassesRoot;
				RegistryKey key_new;

				key_new = rk_root.CreateSubKey("Telronex.stmpub");
				key_new.SetValue(null, "示例学籍离线档案");

				key_new = rk_root.CreateSubKey("Telronex.stmpub\\shell");
				key_new.SetValue(null, "open");

				key_new = rk_root.CreateSubKey("Telronex.stmpub\\shell\\open");
				key_new.SetValue(null, "编辑(&E)");

				key_new = rk_root.CreateSubKey("Telronex.stmpub\\shell\\open\\command");
				// Both the executable path and "%1" are quoted so that paths containing spaces
				// reach GetCommandLineArgs as one argument each.
				key_new.SetValue(null, "\"" + Application.ExecutablePath + "\" \"%1\"");

				// The extension key's default value names the ProgID above; Explorer follows it to
				// find the open command.
				key_new = rk_root.CreateSubKey(".stmpub");
				key_new.SetValue(null, "Telronex.stmpub");

				// Creates an empty subkey named after the ProgID under the extension key; no
				// values are written to it.
				key_new = rk_root.CreateSubKey(".stmpub\\Telronex.stmpub");
			}
			catch
			{
			}
		}
	}
}
