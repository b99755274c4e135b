/*
 * Tests for the two row lists: ControlListBox, which holds one cell control per numbered row, and
 * RibbonBarBox, which stacks ribbon bars as lines. Rows and lines are created by setting a count
 * on the collection after the form is shown. The tests check stacking, the selection while rows
 * move, are removed or are clicked, and the events and styles that follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Obroria.DotNetBar;
using Xunit;

namespace Forms.Tests
{
	public class ListTests
	{
		/// <summary>
		/// Public and parameterless, so the generic list can create cells itself.
		/// </summary>
		public class Cell : Panel
		{
			public Cell()
			{
				Height = 24;
				Controls.Add(new Label { Text = "cell" });
			}
		}

		static ControlListBox<Cell> ShowList(Form form, int rows)
		{
			var list = new ControlListBox<Cell> { Dock = DockStyle.Fill };
			form.Controls.Add(list);
			form.Show();
			// Setting Count creates the rows; the form is already shown, so they are laid out at
			// once.
			list.Rows.Count = rows;
			return list;
		}

		[Fact]
		public void ControlListBoxHoldsNumberedRowsAndMovesTheSelectedOne()
		{
			using (var form = new Form()) {
				var list = ShowList(form, 3);
				var rows = list.Rows.ToArray();
				int changes = 0;
				list.SelectedIndexChanged += (s, e) => changes++;

				// Adding rows leaves the last one, index 2, selected. Titles are numbered from 1,
				// and each cell sits in a parent container stacked from top to bottom.
				Assert.Equal(2, list.SelectedIndex);
				Assert.Equal(new[] { "1", "2", "3" }, rows.Select(list.GetRowTitle));
				Assert.True(rows[0].Parent.Top < rows[1].Parent.Top && rows[1].Parent.Top < rows[2].Parent.Top);

				list.SelectedRow = rows[0];
				// MoveDown returns the row's new index, and the selection travels with the row;
				// MoveUp at the top stays at 0.
				Assert.Equal(1, list.MoveDown());
				Assert.Same(rows[0], list.Rows[1]);
				Assert.Same(rows[0], list.SelectedRow);
				Assert.True(rows[1].Parent.Top < rows[0].Parent.Top);
				Assert.Equal(0, list.MoveUp());
				Assert.Equal(0, list.MoveUp());
				Assert.Same(rows[0], list.Rows[0]);
				Assert.True(changes > 0);
			}
		}

		[Fact]
		public void SelectedRowSelectsThatRowAfterAMove()
		{
			using (var form = new Form()) {
				var list = ShowList(form, 3);
				Cell last = list.Rows[2];
				// Selecting by row object must find the row at its new position after the move.
				list.SelectedIndex = 0;
				list.MoveDown();
				list.SelectedRow = last;
				Assert.Same(last, list.SelectedRow);
			}
		}

		[Fact]
		public void RemovingAnotherRowKeepsTheSelection()
		{
			using (var form = new Form()) {
				var list = ShowList(form, 3);
				Cell selected = list.Rows[2];
				// Removing a row above the selection shifts its index from 2 to 1 while the same
				// row stays selected.
				list.Rows.RemoveAt(0);
				Assert.Same(selected, list.SelectedRow);
				Assert.Equal(1, list.SelectedIndex);
			}
		}

		[Fact]
		public void ARowDeselectedOnceIsSelectedAgainByAClick()
		{
			using (var form = new Form()) {
				var list = ShowList(form, 2);
				list.SelectedIndex = 0;
				// A click on an unselected cell selects its row.
				Input.Click(list.Rows[1]);
				Assert.Equal(1, list.SelectedIndex);
			}
		}

		/// <summary>
		/// Public so the generic box can create lines.
		/// </summary>
		public class Line : RibbonBar { }

		class Box : RibbonBarBox<Line>
		{
			/// <summary>
			/// Records each line index passed to UpdateLine, so the test can check which lines were
			/// refreshed and in what order.
			/// </summary>
			public readonly List<int> Updated = new List<int>();

			protected override void UpdateLine(int line)
			{
				Updated.Add(line);
				Lines[line].Text = "Line " + (line + 1);
			}
		}

		[Fact]
		public void RibbonBarBoxStacksLinesAndMarksTheClickedOne()
		{
			using (var form = new Form { ClientSize = new System.Drawing.Size(300, 400) }) {
				var box = new Box { Dock = DockStyle.Fill };
				form.Controls.Add(box);
				form.Show();
				int changes = 0;
				box.SelectedIndexChanged += (s, e) => changes++;

				box.Lines.Count = 3;
				Line[] lines = box.Lines.ToArray();
				Assert.Equal(new[] { 0, 1, 2 }, box.Updated);
				Assert.Equal(new[] { "Line 1", "Line 2", "Line 3" }, lines.Select(l => l.Text));
				Assert.True(lines[0].Bottom < lines[1].Top && lines[1].Bottom < lines[2].Top);
				Assert.All(lines, l => Assert.Equal(box.ClientSize.Width - 6, l.Width));

				var normal = lines[1].TitleStyle.BackColor;
				// The clicked line takes its mouse-over title colour as its title style; clicking
				// another line restores the first one's normal colour. That makes two selection
				// changes.
				Input.Click(lines[1]);
				Assert.Same(lines[1], box.SelectedLine);
				Assert.Equal(lines[1].TitleStyleMouseOver.BackColor, lines[1].TitleStyle.BackColor);
				Input.Click(lines[0]);
				Assert.Equal(0, box.SelectedIndex);
				Assert.Equal(normal, lines[1].TitleStyle.BackColor);
				Assert.Equal(2, changes);

				// Add appends one line and updates only index 3; widening the form resizes every
				// line.
				box.Lines.Add();
				Assert.Equal(4, box.Lines.Count);
				Assert.Equal(3, box.Updated.Last());
				form.Width += 40;
				Assert.All(box.Lines, l => Assert.Equal(box.ClientSize.Width - 6, l.Width));
			}
		}

		[Fact]
		public void RibbonBarBoxRemovalKeepsTheSelectedLineAndClosesTheGap()
		{
			using (var form = new Form { ClientSize = new System.Drawing.Size(300, 400) }) {
				var box = new Box { Dock = DockStyle.Fill };
				form.Controls.Add(box);
				form.Show();
				box.Lines.Count = 3;
				Line[] lines = box.Lines.ToArray();
				box.SelectedLine = lines[2];

				box.Lines.RemoveAt(0);
				Assert.Same(lines[2], box.SelectedLine);
				Assert.Equal(lines[0].Top, lines[1].Top);
				Assert.Equal(lines[1].Bottom + 2, lines[2].Top);
				// Cutting the count to 1 removes the selected line, so the selection becomes null.
				box.Lines.Count = 1;
				Assert.Null(box.SelectedLine);
			}
		}
	}
}
