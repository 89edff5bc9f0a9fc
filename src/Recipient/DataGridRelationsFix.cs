/*
 * Attaches to one DataGrid and responds to each DataSourceChanged. A null source leads to Unbind;
 * any other source leads to Bind on the CurrencyManager for the current DataSource and DataMember.
 * hiddenStyles holds child table styles taken out of the grid until their list becomes current,
 * and lastManager remembers the previous list so its edit can be ended. Both paths reach grid
 * internals through reflection by private field name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Recipient
{
	/// <summary>
	/// 补 Mono 的 DataGrid 在子表上的缺陷（.NET Framework 上没有 table_relations 字段，这里什么也不做）：
	/// 表样式有列样式时不收集子表关系，行头没有“+”；进入有自己表样式的子表时 NavigateTo 抛出 NullReferenceException；
	/// 回到父表时不结束子表当前行的编辑；重新绑定时不清除父行栏，BindingContext 里旧文件的子表 CurrencyManager
	/// 还跟着 dataViewCurrent 的位置走，换了文件后绘制或点击时出错。
	/// 每次数据源改变后，把当前列表的子表关系补进它的表样式，并把子表的表样式先收起来，进入子表后再放回；
	/// 在父表和子表之间切换时结束离开的那张表上当前行的编辑；解除绑定时清除父行栏并换一个新的 BindingContext。
	/// </summary>
	internal sealed class DataGridRelationsFix
	{
		/// <summary>
		/// Null when DataGridTableStyle has no such field; the constructor then leaves the grid
		/// untouched and attaches no handler.
		/// </summary>
		private static readonly FieldInfo relationsField = typeof(DataGridTableStyle).GetField("table_relations", BindingFlags.NonPublic | BindingFlags.Instance);
		/// <summary>
		/// Names of private Stack fields on DataGrid that Unbind empties.
		/// </summary>
		private static readonly string[] navigationStacks = {"data_source_stack", "data_grid_table_style_stack", "grid_style_stack"};
		private DataGrid grid;
		private ArrayList hiddenStyles = new ArrayList();
		private CurrencyManager lastManager;

		public DataGridRelationsFix(DataGrid grid)
		{
			if (relationsField != null)
			{
				this.grid = grid;
				grid.DataSourceChanged += new EventHandler(grid_DataSourceChanged);
			}
		}

		private void grid_DataSourceChanged(object sender, EventArgs e)
		{
			if (grid.DataSource == null)
			{
				Unbind();
			}
			else
			{
				Bind((CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember]);
			}
			// Layout is redone after either path so that row headers and parent rows reflect the
			// changed relations and styles.
			grid.PerformLayout();
		}

		/// <summary>
		/// Hidden styles go back into the grid, and the form gets a new BindingContext, so
		/// CurrencyManagers created for the old source are no longer returned.
		/// </summary>
		private void Unbind()
		{
			foreach (string stack in navigationStacks)
			{
				((Stack)typeof(DataGrid).GetField(stack, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid)).Clear();
			}
			foreach (DataGridTableStyle hidden in hiddenStyles)
			{
				grid.TableStyles.Add(hidden);
			}
			hiddenStyles.Clear();
			lastManager = null;
			grid.FindForm().BindingContext = new BindingContext();
		}

		/// <summary>
		/// Ends the edit on the previous list when a different manager becomes current, then
		/// restores hidden styles whose MappingName equals the new list's name. The loop runs
		/// backwards so that RemoveAt does not skip entries.
		/// </summary>
		private void Bind(CurrencyManager manager)
		{
			if (lastManager != null && lastManager != manager)
			{
				lastManager.EndCurrentEdit();
			}
			lastManager = manager;
			// The list is cast to ITypedList, as a DataView is; its name is the style mapping name
			// looked up below.
			string listName = ((ITypedList)manager.List).GetListName(null);
			for (int i = hiddenStyles.Count - 1; i >= 0; i--)
			{
				DataGridTableStyle hidden = (DataGridTableStyle)hiddenStyles[i];
				if (hidden.MappingName == listName)
				{
					hiddenStyles.RemoveAt(i);
					grid.TableStyles.Add(hidden);
				}
			}
			DataGridTableStyle style = grid.TableStyles[listName];
			if (style == null)
			{
				// Without a table style for this list, there is nothing to extend.
				return;
			}
			ArrayList relations = (ArrayList)relationsField.GetValue(style);
			// Each item property of type IBindingList is a child list. Its name is added once to
			// the style's relation list, and any table style mapped to that name moves into
			// hiddenStyles. For example, on a Class list with a ClassStudent relation,
			// "ClassStudent" is added and its style stays hidden until that child list is bound.
			foreach (PropertyDescriptor property in manager.GetItemProperties())
			{
				if (typeof(IBindingList).IsAssignableFrom(property.PropertyType))
				{
					if (!relations.Contains(property.Name))
					{
						relations.Add(property.Name);
					}
					DataGridTableStyle child = grid.TableStyles[property.Name];
					if (child != null)
					{
						grid.TableStyles.Remove(child);
						hiddenStyles.Add(child);
					}
				}
			}
		}
	}
}
