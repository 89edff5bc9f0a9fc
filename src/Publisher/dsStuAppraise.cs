/*
 * Declares the data set for appraisal files: a class table, a student table, per-student summary,
 * punishment and award tables, a term table and four id/text lookup tables, all built through
 * StuInfoSchema in the constructor. Relations link classes to students by ClassID, and each
 * student to their summary, punishment and award rows by StuID.
 */
using System;
using System.Data;

namespace Publisher
{
	/// <summary>
	/// 学生评价信息文件（学期总结、处分、获奖）的类型化数据集。
	/// </summary>
	public class dsStuAppraise : DataSet
	{
		/// <summary>
		/// Public references to the tables added in the constructor; the FileInfo table can be
		/// reached only through Tables["FileInfo"].
		/// </summary>
		public readonly DataTable Class;
		public readonly DataTable StudentApp;
		public readonly SummaryDataTable Summary;
		public readonly DataTable Punish;
		public readonly DataTable Award;
		public readonly DataTable mark;
		public readonly TermDataTable Term;
		public readonly DataTable punishlevel;
		public readonly DataTable awardclass;
		public readonly DataTable awardlevel;

		public dsStuAppraise()
		{
			DataSetName = "dsStuAppraise";
			StuInfoSchema.AddTable(this, new DataTable("FileInfo"), "FileType");
			Class = StuInfoSchema.AddTable(this, new DataTable("Class"), "ClassID,Name");
			StudentApp = StuInfoSchema.AddTable(this, new DataTable("StudentApp"), "StuID,ClassID,StuNo,Name");
			// Summary and Term are created as their nested subclasses before AddTable, so their
			// typed accessors work on the same instances that receive the columns.
			Summary = new SummaryDataTable();
			StuInfoSchema.AddTable(this, Summary,
				"StuID,TermID:Int32,ConductMark:Int32,PEMark:Int32,VisionMark:Int32,PoliticsSco:Decimal,ChineseSco:Decimal,"
				+ "MathsSco:Decimal,ForeLangSco:Decimal,PhysicsSco:Decimal,ChemistrySco:Decimal,BiologySco:Decimal,"
				+ "HistorySco:Decimal,GeographySco:Decimal,MusicSco:Decimal,ArtSco:Decimal,PESco:Decimal,SkillSco:Decimal,"
				+ "TotalSco:Decimal,Position,ExtrGroup,Comment,SickLeave:Int32,AffaLeave:Int32,Truancy:Int32,Late:Int32,"
				+ "LeaveEarly:Int32");
			Punish = StuInfoSchema.AddTable(this, new DataTable("Punish"), "StuID,Date:DateTime,Level:Int32,Reason");
			Award = StuInfoSchema.AddTable(this, new DataTable("Award"),
				"StuID,Date:DateTime,Class:Int32,Level:Int32,Content,Tutor");
			mark = StuInfoSchema.AddLookup(this, "mark");
			Term = new TermDataTable();
			StuInfoSchema.AddTable(this, Term, "TermID:Int32,Name");
			punishlevel = StuInfoSchema.AddLookup(this, "punishlevel");
			awardclass = StuInfoSchema.AddLookup(this, "awardclass");
			awardlevel = StuInfoSchema.AddLookup(this, "awardlevel");
			// Relations.Add with two columns also creates a unique constraint on the parent column
			// and a foreign key on the child column. As a result, duplicate parent keys or child
			// rows whose key has no parent throw while constraints are enforced.
			Relations.Add("ClassStudent", Class.Columns["ClassID"], StudentApp.Columns["ClassID"]);
			Relations.Add("StudentSummary", StudentApp.Columns["StuID"], Summary.Columns["StuID"]);
			Relations.Add("StudentPunish", StudentApp.Columns["StuID"], Punish.Columns["StuID"]);
			Relations.Add("StudentAward", StudentApp.Columns["StuID"], Award.Columns["StuID"]);
		}

		public class SummaryDataTable : DataTable
		{
			public SummaryDataTable() : base("Summary")
			{
			}

			/// <summary>
			/// Looks the column up by name, so it returns null if the table has no TotalSco column.
			/// </summary>
			public DataColumn TotalScoColumn
			{
				get
				{
					return Columns["TotalSco"];
				}
			}
		}

		public class TermDataTable : DataTable
		{
			public TermDataTable() : base("Term")
			{
			}

			/// <summary>
			/// Count and the indexer are shortcuts over Rows; the indexer throws for an index
			/// outside 0..Count-1.
			/// </summary>
			public int Count
			{
				get
				{
					return Rows.Count;
				}
			}

			public DataRow this[int index]
			{
				get
				{
					return Rows[index];
				}
			}
		}
	}
}
