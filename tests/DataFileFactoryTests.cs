/*
 * Exercises DataFileFactory against real files in the temp folder. Each test writes a file or
 * leaves it absent, builds a factory on that path, and checks tables through GetData, which Read
 * flattens into one string. Tables are kept as "[Name]" sections that start with a header line.
 * The tests expect a table to end at its first blank line, and a "TableSpecs" table to record the
 * fields and types of each saved table.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace iomgr
{
    /// <summary>
    /// Reading, saving and appending tables, and the factory's settings, on files in a temp folder.
    /// </summary>
    public class DataFileFactoryTests
    {
        private static string NewFile(string content)
        {
            // A GUID name gives each test its own file, so the tests share no state. Null content
            // leaves the file absent, so the factory has to create it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            if(content != null)
                File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The rows GetData returns, with ";" between the values and "|" between the rows.
        /// </summary>
        private static string Read(IDataFactory factory, string source, string query)
        {
            // Select() with no filter returns every row. For example, rows (1,Apple) and (2,Pear)
            // become "1;Apple|2;Pear".
            return string.Join("|", factory.GetData(source, query).Table.Select().Select(r => string.Join(";", r.ItemArray)));
        }

        private static Recordset Headed(string text)
        {
            // The characters are used in order: "," between values, "\n" between rows, and "]" to
            // end the header line.
            return new Recordset(text, ",\n]".ToCharArray());
        }

        [Fact]
        public void GetDataReadsTheTableUpToItsFirstBlankLine()
        {
            // The "[Other]" section and the "3,Plum" row after the blank line must not appear.
            // Although the query lists Name before Id, the values keep the file's column order.
            string path = NewFile("[Other]\nId,Name\n9,Fig\n\n[Orders]\nId,Name\n1,Apple\n2,Pear\n\n3,Plum\n");
            IDataFactory factory = new DataFileFactory(path);
            Assert.Equal("1;Apple|2;Pear", Read(factory, "Orders", "SELECT Name, Id FROM Orders"));
            // A missing file gives no fields even though the query names "Id", unlike a missing
            // table in an existing file.
            Recordset none = new DataFileFactory(path + ".missing").GetData("Orders", "Id");
            Assert.Empty(none.Fields);
            Assert.Equal(0, none.Count);
        }

        [Theory]
        [InlineData("SELECT Id, Name FROM Orders")]
        [InlineData("select Id,Name from Orders")]
        [InlineData("SELECT Id , Name")]
        [InlineData("Id, Name FROM Orders")]
        [InlineData(" Id,Name ")]
        public void TheSelectListNamesTheColumnsOfAMissingTable(string query)
        {
            // Each form, with or without SELECT and FROM, in any case and with any spacing, should
            // give the fields Id and Name.
            Recordset rs = new DataFileFactory(NewFile("[Other]\n1\n\n")).GetData("Orders", query);
            Assert.Equal(new[] {"Id", "Name"}, rs.Fields);
            Assert.Equal(0, rs.Count);
        }

        [Fact]
        public void SaveDataReplacesOnlyThatTableAndRegistersItsSpec()
        {
            string path = NewFile(null);
            // The first save creates the absent file and returns true.
            Assert.True(new DataFileFactory(path).SaveData("Orders", Headed("Id,Name]1,Apple\n2,Pear")));
            DataFileFactory factory = new DataFileFactory(path);
            factory.SaveData("Stock", Headed("Item]Apple"));
            // Saving Orders again replaces its rows, so only "3;Plum" remains and Stock is left
            // untouched.
            factory.SaveData("Orders", Headed("Id,Name]3,Plum"));
            Assert.Equal("3;Plum", Read(factory, "Orders", "Id, Name"));
            Assert.Equal("Apple", Read(factory, "Stock", "Item"));
            // With ";" as the value delimiter, the comma-joined field and type lists come back as
            // single values. The spec table also lists itself first.
            factory.Delimiters = ";";
            Assert.Equal("TableSpecs;SpecName,Fields,Types;String,String,String|Orders;Id,Name;System.String,System.String"
                + "|Stock;Item;System.String", Read(factory, "TableSpecs", "SpecName, Fields, Types"));
        }

        [Fact]
        public void SaveDataWritesARecordsetWithNoColumns()
        {
            string path = NewFile(null);
            DataFileFactory factory = new DataFileFactory(path);
            // A missing table in an absent file gives a recordset with no columns. Saving it still
            // writes the section and a spec row with empty Fields and Types.
            Assert.True(factory.SaveData("Empty", factory.GetData("Empty", "Id")));
            Assert.Contains("[Empty]", File.ReadAllText(path));
            factory.Delimiters = ";";
            Assert.EndsWith("|Empty;;", Read(factory, "TableSpecs", "SpecName, Fields, Types"));
        }

        [Fact]
        public void AppendDataAddsRowsAtTheTablesEndOrAddsTheTable()
        {
            // The file uses "\r\n" line ends. The appended row must still join Orders, and Stock
            // must stay readable.
            DataFileFactory factory = new DataFileFactory(NewFile("[Orders]\r\nId,Name\r\n1,Apple\r\n\r\n[Stock]\r\nItem\r\nApple\r\n\r\n"));
            Assert.True(factory.AppendData("Orders", new Recordset("2,Pear", new[] {"Id", "Name"}, ',', '\n')));
            // Appending to a table the file lacks adds that table.
            factory.AppendData("Prices", new Recordset("Apple,3", new[] {"Item", "Price"}, ',', '\n'));
            Assert.Equal("1;Apple|2;Pear", Read(factory, "Orders", "Id, Name"));
            Assert.Equal("Apple", Read(factory, "Stock", "Item"));
            Assert.Equal("Apple;3", Read(factory, "Prices", "Item, Price"));
        }

        [Fact]
        public void LocationAndDelimitersSetWhereAndHowTablesAreKept()
        {
            string path = NewFile(null);
            // Setting Location replaces the constructor's path, and the saves below are checked
            // against the new one.
            DataFileFactory factory = new DataFileFactory("unused.txt");
            factory.Location = path;
            // The getter gives ",\n\n" by default and ";\n" after ";" is assigned, so assigning
            // one character does not read back as that character alone.
            Assert.Equal(",\n\n", factory.Delimiters);
            factory.Delimiters = ";";
            Assert.Equal(";\n", factory.Delimiters);
            factory.SaveData("Orders", Headed("Id,Name]1,Apple"));
            Assert.True(File.Exists(path));
            Assert.Equal("1;Apple", Read(factory, "Orders", "Id, Name"));
        }
    }
}
