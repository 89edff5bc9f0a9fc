/*
 * Declares the data set for completion files: classes, one wide student table of subject marks
 * with graduation and promotion details, and id/text lookups named mark and promotype.
 */
using System;
using System.Data;

namespace Publisher
{
	/// <summary>
	/// 学生完成信息文件（成绩、毕业、升学）的类型化数据集。
	/// </summary>
	public class dsStuFinish : DataSet
	{
		public readonly DataTable Class;
		public readonly DataTable StudentFin;
		public readonly DataTable mark;
		public readonly DataTable promotype;

		public dsStuFinish()
		{
			DataSetName = "dsStuFinish";
			StuInfoSchema.AddTable(this, new DataTable("FileInfo"), "FileType");
			Class = StuInfoSchema.AddTable(this, new DataTable("Class"), "ClassID,Name");
			// The per-subject marks, GraduMark and PromoType are Int32 codes, while GraduSco,
			// PromoSco and EnrolSco-style score columns are Decimal.
			StudentFin = StuInfoSchema.AddTable(this, new DataTable("StudentFin"),
				"StuID,ClassID,StuNo,Name,IsGraduated:Boolean,GraduCode,FinCode,PoliticsMark:Int32,ChineseMark:Int32,"
				+ "MathsMark:Int32,ForeLangMark:Int32,PhysicsMark:Int32,ChemistryMark:Int32,BiologyMark:Int32,"
				+ "HistoryMark:Int32,GeographyMark:Int32,MusicMark:Int32,ArtMark:Int32,PEMark:Int32,SkillMark:Int32,"
				+ "GraduMark:Int32,GraduSco:Decimal,PromoType:Int32,PromoTo,PromoSco:Decimal");
			mark = StuInfoSchema.AddLookup(this, "mark");
			promotype = StuInfoSchema.AddLookup(this, "promotype");
			// Only the class-to-student relation exists here, since all other student data sits in
			// the same row.
			Relations.Add("ClassStudent", Class.Columns["ClassID"], StudentFin.Columns["ClassID"]);
		}
	}
}
