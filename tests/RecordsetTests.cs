/*
 * Checks the ways a Recordset can be built: from delimited text with a header, from text with
 * given field names, or from a DataTable or DataSet. It also covers the row cursor with its BOF
 * and EOF flags, and field access by index or by name. Out-of-range reads give "" and out-of-range
 * writes are dropped. Writing to an unknown name while on a row adds that column.
 */
using System.Data;
using Xunit;

namespace iomgr
{
    /// <summary>
    /// Building a Recordset, moving its cursor, and reading and editing its fields.
    /// </summary>
    public class RecordsetTests
    {
        [Fact]
        public void ARecordsetIsBuiltFromDelimitedText()
        {
            // ";" separates values, "\n" separates rows and "]" ends the header. The cursor starts
            // on the first row, so "Name" reads "Apple".
            Recordset headed = new Recordset("Id;Name]1;Apple\n2;Pear", ";\n]".ToCharArray());
            Assert.Equal(new[] {"Id", "Name"}, headed.Fields);
            Assert.Equal(2, headed.Count);
            Assert.Equal("Apple", headed["Name"]);
            // Text with no "]" gives zero rows.
            Assert.Equal(0, new Recordset("Id;Name", ";\n]".ToCharArray()).Count);
            // Values beyond the given names are named by position, so the third and fourth become
            // Column3 and Column4.
            Recordset named = new Recordset("1,Apple,red,big|2,Pear", new[] {"Id", "Name"}, ',', '|');
            Assert.Equal(new[] {"Id", "Name", "Column3", "Column4"}, named.Fields);
            Assert.Equal("big", named[3]);
        }

        [Fact]
        public void ARecordsetWrapsADataTableOrADataSetsFirstTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Id");
            table.Rows.Add("1");
            DataSet set = new DataSet();
            set.Tables.Add(table);
            // The DataSet's first table is used as the same object, not a copy.
            Assert.Same(table, new Recordset(set).Table);
            Recordset rs = new Recordset(table);
            Assert.Equal("1", rs["Id"]);
            Assert.Equal(new[] {"Id"}, rs.Fields);
            DataTable other = new DataTable();
            other.Columns.Add("Name");
            // Fields follows the current table, including a later column rename. A null table
            // gives no fields.
            rs.Table = other;
            Assert.Equal(new[] {"Name"}, rs.Fields);
            other.Columns[0].ColumnName = "Label";
            Assert.Equal(new[] {"Label"}, rs.Fields);
            rs.Table = null;
            Assert.Empty(rs.Fields);
        }

        [Fact]
        public void TheCursorMovesOverTheRowsAndFlagsBothEnds()
        {
            Recordset rs = new Recordset("1\n2", new[] {"Id"}, ',', '\n');
            Assert.False(rs.BOF || rs.EOF);
            Assert.True(rs.MoveNext());
            // Moving past the last row returns false and sets EOF, but the cursor stays on row
            // "2".
            Assert.False(rs.MoveNext());
            Assert.True(rs.EOF);
            Assert.Equal("2", rs["Id"]);
            Assert.True(rs.MovePrevious());
            Assert.False(rs.MovePrevious());
            Assert.True(rs.BOF);
            Assert.Equal("1", rs["Id"]);
            rs.CurrentRow = 1;
            Assert.Equal("2", rs["Id"]);
            // An index past the end sets EOF and keeps row 1. Setting -1 sets both flags, and
            // MoveFirst clears them.
            rs.CurrentRow = 2;
            Assert.True(rs.EOF && !rs.BOF);
            Assert.Equal(1, rs.CurrentRow);
            rs.CurrentRow = -1;
            Assert.True(rs.EOF && rs.BOF);
            Assert.True(rs.MoveFirst());
            Assert.False(rs.BOF || rs.EOF);
            // With no rows, both moves fail and both flags are set.
            Recordset empty = new Recordset(new DataTable());
            Assert.False(empty.MoveFirst());
            Assert.False(empty.MoveNext());
            Assert.True(empty.BOF && empty.EOF);
        }

        [Fact]
        public void FieldsAreReadEditedAndAdded()
        {
            Recordset rs = new Recordset();
            Assert.True(rs.AddField("Id", typeof(string)));
            // A duplicate name is refused.
            Assert.False(rs.AddField("Id", typeof(string)));
            rs.AddNew();
            rs[0] = "1";
            // Writing an unknown name on the new row adds a "Name" column. The AddNew below splits
            // on ',' and names the extra value Column3.
            rs["Name"] = "Apple";
            rs.AddNew("2,Pear,red", ',');
            // With two rows Update returns true. On the empty recordset at the end it returns
            // false.
            Assert.True(rs.Update());
            Assert.Equal(2, rs.Count);
            Assert.Equal(new[] {"Id", "Name", "Column3"}, rs.Fields);
            Assert.Equal("red", rs["Column3"]);
            // The cursor stays on the last added row, as the Column3 read shows, so it must move
            // back before row one is read.
            rs.MoveFirst();
            Assert.Equal("1", rs["Id"]);
            Assert.Equal("Apple", rs[1]);
        }

        [Fact]
        public void OutOfRangeReadsGiveEmptyAndWritesAreIgnored()
        {
            Recordset rs = new Recordset("1", new[] {"Id"}, ',', '\n');
            // Index 5 is past the only column, so the write is dropped and the read gives "".
            rs[5] = "x";
            Assert.Equal("", rs[5]);
            Assert.Equal("", rs["Name"]);
            Recordset empty = new Recordset();
            // With no rows and no columns, a named write adds no field.
            empty["Id"] = "1";
            Assert.Empty(empty.Fields);
            Assert.Equal("", empty[0]);
            Assert.False(empty.Update());
        }
    }
}
