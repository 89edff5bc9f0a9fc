/*
 * Shows a DataGrid column whose cells store a code from ValueMember and draw the matching
 * DisplayMember text from DataSource. Editing goes through one hidden drop-down-list ComboBox that
 * the column owns. The grid calls Edit to fill, place and show the combo box on a cell, then
 * Commit or Abort to write the choice back and hide it. Painting and sizing both go through
 * GetText, which finds the row value by a linear scan of the list. editIndex and isEditing carry
 * state from Edit to Commit.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DataGridExtensions
{
	/// <summary>
	/// 以下拉列表编辑代码值的 DataGrid 列：单元格显示数据源中与其值对应的 DisplayMember 文本。
	/// </summary>
	public class DataGridComboBoxColumnStyle : DataGridColumnStyle
	{
		/// <summary>
		/// One editor control reused for every cell of the column; DropDownList style limits input
		/// to list items, and the control stays hidden until Edit shows it.
		/// </summary>
		private ComboBox comboBox;
		private object dataSource;
		private string displayMember = "";
		private string valueMember = "";
		/// <summary>
		/// Index of the row's value in the list when editing began, or -1 if it was not found;
		/// Commit writes only when the selection has moved away from it.
		/// </summary>
		private int editIndex = -1;
		private bool isEditing = false;

		public DataGridComboBoxColumnStyle()
		{
			comboBox = new ComboBox();
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Visible = false;
		}

		public object DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				dataSource = value;
			}
		}

		public string DisplayMember
		{
			get
			{
				return displayMember;
			}
			set
			{
				displayMember = value;
			}
		}

		public string ValueMember
		{
			get
			{
				return valueMember;
			}
			set
			{
				valueMember = value;
			}
		}

		/// <summary>
		/// Reads a named property through TypeDescriptor, so it works for DataRowView items as well
		/// as plain objects.
		/// </summary>
		private static object GetMemberValue(object item, string member)
		{
			return TypeDescriptor.GetProperties(item)[member].GetValue(item);
		}

		/// <summary>
		/// Linear search of dataSource, read as an IList, comparing value.Equals against each
		/// item's ValueMember; it returns the first match or -1. For example, value 2 against items
		/// with ids 1, 2, 3 returns index 1.
		/// </summary>
		private int FindIndex(object value)
		{
			IList list = (IList)dataSource;
			for (int i = 0; i < list.Count; i++)
			{
				if (value.Equals(GetMemberValue(list[i], valueMember)))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Null and DBNull show NullText, and a value with no matching item shows its own ToString,
		/// so an unknown code 7 is drawn as "7".
		/// </summary>
		private string GetText(object value)
		{
			if (value == null || value == DBNull.Value)
			{
				return NullText;
			}
			int index = FindIndex(value);
			return index < 0 ? value.ToString() : GetMemberValue(((IList)dataSource)[index], displayMember).ToString();
		}

		/// <summary>
		/// Moves the combo box into the new grid's Controls so it is placed in grid coordinates,
		/// detaching it from any earlier parent first.
		/// </summary>
		protected override void SetDataGridInColumn(DataGrid value)
		{
			base.SetDataGridInColumn(value);
			if (comboBox.Parent != null)
			{
				comboBox.Parent.Controls.Remove(comboBox);
			}
			if (value != null)
			{
				value.Controls.Add(comboBox);
			}
		}

		/// <summary>
		/// Nothing is shown when the cell, the column or the table style is read-only. The bindings
		/// are assigned again on each edit, so changes to DataSource, DisplayMember or ValueMember
		/// take effect at the next edit.
		/// </summary>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			if (readOnly || ReadOnly || DataGridTableStyle.ReadOnly)
			{
				return;
			}
			comboBox.DisplayMember = displayMember;
			comboBox.ValueMember = valueMember;
			comboBox.DataSource = dataSource;
			object value = GetColumnValueAtRow(source, rowNum);
			editIndex = FindIndex(value);
			// An index of -1 clears the selection when the stored value has no list item.
			comboBox.SelectedIndex = editIndex;
			comboBox.Bounds = bounds;
			comboBox.Visible = cellIsVisible;
			isEditing = true;
			if (cellIsVisible)
			{
				comboBox.Focus();
			}
		}

		/// <summary>
		/// Writes back only when the selection differs from editIndex, storing DBNull when nothing
		/// is selected, then hides the editor through Abort; it always returns true.
		/// </summary>
		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			if (isEditing && comboBox.SelectedIndex != editIndex)
			{
				SetColumnValueAtRow(dataSource, rowNum, comboBox.SelectedIndex < 0 ? DBNull.Value : comboBox.SelectedValue);
			}
			Abort(rowNum);
			return true;
		}

		/// <summary>
		/// Hides the editor and repaints the column without writing anything.
		/// </summary>
		protected override void Abort(int rowNum)
		{
			isEditing = false;
			comboBox.Visible = false;
			Invalidate();
		}

		protected override void ConcedeFocus()
		{
			comboBox.Visible = false;
		}

		protected override int GetMinimumHeight()
		{
			return comboBox.PreferredHeight;
		}

		protected override int GetPreferredHeight(Graphics g, object value)
		{
			return comboBox.PreferredHeight;
		}

		/// <summary>
		/// Width is the measured display text plus one scroll-bar width, leaving room for the
		/// drop-down button; height matches the combo box.
		/// </summary>
		protected override Size GetPreferredSize(Graphics g, object value)
		{
			Size size = Size.Ceiling(g.MeasureString(GetText(value), DataGridTableStyle.DataGrid.Font));
			return new Size(size.Width + SystemInformation.VerticalScrollBarWidth, comboBox.PreferredHeight);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
		{
			Paint(g, bounds, source, rowNum, false);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
		{
			Paint(g, bounds, source, rowNum, SystemBrushes.Window, SystemBrushes.WindowText, alignToRight);
		}

		/// <summary>
		/// Draws the looked-up text rather than the raw code, on one line and inset two pixels on
		/// the left and top, right-to-left when alignToRight is set.
		/// </summary>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			g.FillRectangle(backBrush, bounds);
			StringFormat format = new StringFormat();
			if (alignToRight)
			{
				format.FormatFlags = StringFormatFlags.DirectionRightToLeft;
			}
			format.FormatFlags |= StringFormatFlags.NoWrap;
			g.DrawString(GetText(GetColumnValueAtRow(source, rowNum)), DataGridTableStyle.DataGrid.Font, foreBrush, new RectangleF(bounds.X + 2, bounds.Y + 2, bounds.Width - 2, bounds.Height - 2), format);
			format.Dispose();
		}
	}
}
