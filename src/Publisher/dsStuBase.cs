/*
 * Declares the data set for basic student files: classes, students with personal and family
 * details, social relations, resume entries, and id/text lookups for sex, nation, residence type
 * and political status. Columns without a type suffix are strings, so fields such as Age, Income
 * and PostCode hold text.
 */
using System;
using System.Data;

namespace Publisher
{
	/// <summary>
	/// 学生基本信息文件（学生、家庭成员、简历）的类型化数据集。
	/// </summary>
	public class dsStuBase : DataSet
	{
		public readonly DataTable Class;
		public readonly DataTable StudentBas;
		public readonly DataTable SocialRelation;
		public readonly DataTable Resume;
		public readonly DataTable sex;
		public readonly DataTable nation;
		public readonly DataTable resitype;
		public readonly DataTable polipresent;

		public dsStuBase()
		{
			DataSetName = "dsStuBase";
			StuInfoSchema.AddTable(this, new DataTable("FileInfo"), "FileType");
			Class = StuInfoSchema.AddTable(this, new DataTable("Class"), "ClassID,Name");
			// Sex, Nation, ResiType and PoliPresent are Int32 like the id column of the lookup
			// tables. No DataRelation connects them, so these codes are not checked against those
			// tables.
			StudentBas = StuInfoSchema.AddTable(this, new DataTable("StudentBas"),
				"StuID,ClassID,StuNo,Name,PreName,Sex:Int32,Birthday:DateTime,IsDeformity:Boolean,IsPoor:Boolean,IDCard,"
				+ "Nation:Int32,NativePlace,ResiType:Int32,ResiAddr,HomePhone,HomeAddr,PostCode,FamilyOrigin,PoliType,"
				+ "PoliPresent:Int32,SpecExplain,YLState,EnrolDate:DateTime,GraduSchool,PreGraduCode,PreFinCode,"
				+ "IsLodger:Boolean,StrongSuit,EnrolSco:Decimal");
			SocialRelation = StuInfoSchema.AddTable(this, new DataTable("SocialRelation"),
				"StuID,Name,Appellation,Age,Unit,Position,Phone,PoliPresent:Int32,Income,Relation");
			Resume = StuInfoSchema.AddTable(this, new DataTable("Resume"),
				"StuID,BeginDate:DateTime,EndDate:DateTime,Unit,Position,AwardAndPunish,Attestor");
			sex = StuInfoSchema.AddLookup(this, "sex");
			nation = StuInfoSchema.AddLookup(this, "nation");
			resitype = StuInfoSchema.AddLookup(this, "resitype");
			polipresent = StuInfoSchema.AddLookup(this, "polipresent");
			// ClassStudent uses the same name in all three data sets; each student owns their
			// social relation and resume rows through StuID.
			Relations.Add("ClassStudent", Class.Columns["ClassID"], StudentBas.Columns["ClassID"]);
			Relations.Add("StudentSocialRelation", StudentBas.Columns["StuID"], SocialRelation.Columns["StuID"]);
			Relations.Add("StudentResume", StudentBas.Columns["StuID"], Resume.Columns["StuID"]);
		}
	}
}
