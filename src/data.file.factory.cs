/*
 * Stores several named tables in one text file, where each table is a line "[name]" followed by
 * its rows and ended by a blank line. GetData finds a table's lines and parses them into a
 * Recordset. SaveData and AppendData format a Recordset with the Delimiters characters and rewrite
 * the whole file through WriteTable. Before each write, UpdateTableSpec records the table's column
 * names and types in a TableSpecs table in the same file, unless that name is already listed. Text
 * is held in memory with "\n" line ends and written to disk with "\r\n".
 */
using System;
using System.IO;

namespace iomgr
{
    public class DataFileFactory : IDataFactory
    {
        public DataFileFactory(string fileName)
        {
            this.Location = fileName;
        }
        
        /// <summary>
        /// Returns an empty Recordset when the file is missing. Collection restarts at each line
        /// equal to the heading and stops at the first blank line after it.
        /// </summary>
        public Recordset GetData(string source, string query)
        {
            string[] fields = getQueryFields(query);
            Recordset retVal = new Recordset();
            string data = "";
            string tableName = "[" + source + "]";
            
            if(File.Exists(this.location))
            {
                bool foundIt = false;
                string[] fileContent = ReadFromFile(this.location).Split('\n');
                foreach(string aLine in fileContent)
                {	
                    if(aLine.Equals(tableName))
                    {
                        data = "";
                        foundIt = true;
                    }
                    else
                    {
                        if(foundIt)
                        {
                            // A blank line ends the table, so stored rows cannot contain blank
                            // lines; WriteTable places blank lines after each table it replaces.
                            if(string.IsNullOrEmpty(aLine))
                                break;
                            else
                                data += aLine + "\n";
                        }
                    }
                }
                // With a heading delimiter the table starts with the column names, written by
                // WriteData, so the text up to that delimiter is not read as a record.
                if(this.Delimiters.Length > 2)
                    data = data.Substring(data.IndexOf(this.Delimiters[2]) + 1);
                // Values are matched to the query's fields by position, not by the stored column
                // names. A row with more values than fields gets extra columns named "Column" plus
                // the position, for example Column3 when there are two fields.
                retVal = new Recordset(data, fields, this.Delimiters[0], '\n');
            }
            return retVal;
        }

        /// <summary>
        /// Keeps the text between the last "SELECT " and the first " FROM ", in any case, then
        /// removes spaces and splits on commas. For "SELECT a, b FROM t" the prefixed copy finds
        /// "SELECT " at 7, so fromPos is 0 and qry becomes "a, b FROM t"; " FROM " at 4 then cuts
        /// it to "a, b", giving {"a","b"}. A bare list such as "SpecName,Fields,Types" gives
        /// fromPos -7 and no " FROM ", so it is only split.
        /// </summary>
        private static string[] getQueryFields(string query)
        {
            string qry = query;
            int fromPos = ("SELECT " + qry).ToUpper().LastIndexOf("SELECT ") - 7;
            if(fromPos >= 0)
                qry = qry.Substring(fromPos + 7);
            fromPos = (qry + " FROM ").ToUpper().IndexOf(" FROM ");
            if(fromPos < qry.Length)
                qry = qry.Substring(0, fromPos);
            return qry.Replace(" ", "").Split(',');
        }

        public bool AppendData(string source, Recordset data)
        {
            return WriteData(source, data, true);
        }
        
        public bool SaveData(string source, Recordset data)
        {
            return WriteData(source, data, false);
        }
        
        /// <summary>
        /// Builds the table text from the current Delimiters: values are joined by position 0, rows
        /// end with position 1, and an optional heading row ends with position 2. Walking the rows
        /// leaves the Recordset cursor at EOF, and the method returns true once the text is
        /// written.
        /// </summary>
        private bool WriteData(string source, Recordset data, bool append)
        {
            // An append that adds the table to the file writes the heading as a full save does.
            bool newTable = !File.Exists(location) || !ReadFromFile(location).Contains("[" + source + "]");
            // UpdateTableSpec may rewrite the file with a new TableSpecs section. WriteTable then
            // reads the file afresh, so both changes are kept.
            UpdateTableSpec(source, data);
            char[] delimiter = this.Delimiters.ToCharArray();
            string allData = "";
            
            // The heading row is written on a full save or a new table, and only when a third
            // delimiter exists. The default ",\n\n" has three delimiters, so a save writes the
            // column names as the first line.
            if(delimiter.Length > 2 && (!append || newTable))
            {
                string colData = "";
                foreach(string aField in data.Fields)
                {
                    if(!"".Equals(colData))
                        colData += delimiter[0];
                    colData += aField;
                }
                allData += colData + delimiter[2];
            }
            // The loop ends when MoveNext sets EOF after the last row, so every row is written
            // once; an empty Recordset adds no rows.
            data.MoveFirst();
            while(!data.EOF)    
            {
                string colData = "";
                foreach(string aField in data.Fields)
                {
                    if(!"".Equals(colData))
                        colData += delimiter[0];
                    colData += data[aField];
                }
                allData += colData + delimiter[1];
                data.MoveNext();
            }
                        
            WriteTable(source, allData, append);
            return true;
        }
        
        /// <summary>
        /// Rewrites the whole file. With append false, the heading line and the old lines up to the
        /// next "[...]" line are replaced by the heading, allData and blank lines. With append
        /// true, every existing line is kept and allData is inserted before the first blank line
        /// after the heading. A table not yet in the file is added at the end after a blank line.
        /// </summary>
        private void WriteTable(string source, string allData, bool append)
        {
            string tableName = "[" + source + "]";
            
            if(!File.Exists(location))
            {
                CreateFile(location, tableName + "\n" + allData);
            }
            else
            {
                bool foundIt = false;
                string newContent = "";
                // ReadFromFile ends every line with "\n", so the split leaves a trailing empty
                // entry that acts as the blank line closing a table at the end of the file.
                string[] fileContent = ReadFromFile(this.location).Split('\n');
                foreach(string aLine in fileContent)
                {	
                    if(foundIt)
                        foundIt = !(aLine.StartsWith("[") && aLine.EndsWith("]"));
                    if(aLine.Equals(tableName))
                    {
                        if(!append)
                            newContent += tableName + "\n" + allData + "\n\n";
                        foundIt = true;
                    }
                    if(string.IsNullOrEmpty(aLine) && foundIt && append)
                    {
                        newContent += allData;
                        foundIt = false;
                    }
                    if(append || !foundIt)
                        newContent += aLine + "\n";
                }
                if(!newContent.Contains(tableName))
                    newContent += "\n" + tableName + "\n" + allData + "\n";
                CreateFile(location, newContent);           
            }
        }
        
        /// <summary>
        /// Adds a row "name;columns;types" to TableSpecs when source has no row yet, then rewrites
        /// the TableSpecs section with all rows. An existing row is left unchanged even when the
        /// columns now differ.
        /// </summary>
        private void UpdateTableSpec(string source, Recordset data)
        {
            bool foundSpec = false;
            // The specs already in the file are read first, so rewriting them keeps the tables
            // that another factory registered.
            DataFileFactory specFile = new DataFileFactory(location);
            // The getter turns ";" into ";\n", so GetData strips no heading row and splits each
            // spec line on ";".
            specFile.Delimiters = ";";
            Recordset savedSpecs = specFile.GetData("TableSpecs", "SpecName,Fields,Types");
            if(savedSpecs.Count > 0)
                tableSpecs = savedSpecs;
            tableSpecs.MoveFirst();
            while(!tableSpecs.EOF)
            {
                // Column 0 holds the table name; only an exact, case-sensitive match counts as
                // registered.
                if(source.Equals(tableSpecs[0] ?? ""))
                {
                    foundSpec = true;
                    break;
                }
                tableSpecs.MoveNext();
            }
            if(!foundSpec)
            {
                // For columns a (String) and b (Int32) this gives
                // "T;a,b;System.String,System.Int32", which AddNew splits on ";" into three
                // values.
                string tableSpec = source + ";" + getFieldSpecData(data);
                tableSpecs.AddNew(tableSpec, ';');
                string spec = getTableDataString(';', '\n');
                WriteTable("TableSpecs", spec, false);
            }
        }

        /// <summary>
        /// Serializes every row of tableSpecs by column index, with values joined by colDelimiter
        /// and each row ended by rowDelimiter. It leaves the tableSpecs cursor at EOF.
        /// </summary>
        private string getTableDataString(char colDelimiter, char rowDelimiter)
        {
            string retVal = "";
            tableSpecs.MoveFirst();
            while(!tableSpecs.EOF)
            {
                retVal += tableSpecs[0];
                for(int i = 1; i < tableSpecs.Fields.Count; i++)
                    retVal += colDelimiter + tableSpecs[i];
                retVal += rowDelimiter;
                tableSpecs.MoveNext();
            }
            return retVal;
        }
        
        private static string getFieldSpecData(Recordset data)
        {
            string fields = "";
            string types = ";";
            foreach(System.Data.DataColumn aCol in data.Table.Columns)
            {
                fields += aCol.ColumnName + ",";
                types += aCol.DataType + ",";
            }
            // The column names and the types part are joined. types already starts with ";", so
            // one separator ends up between them. A table with no columns gives empty parts.
            return fields.Substring(0, Math.Max(fields.Length - 1, 0)) + types.Substring(0, types.Length - 1);
        }
        
        /// <summary>
        /// Creates or overwrites the file. Lines are written with "\r\n", and ReadFromFile turns
        /// them back into "\n".
        /// </summary>
        private static void CreateFile(string fileName, string allData)
        {
            StreamWriter writer = File.CreateText(fileName);
            writer.Write(allData.Replace("\n", "\r\n"));
            writer.Close();
        }
        
        /// <summary>
        /// ReadLine drops each line end and "\n" is added back, so the content ends with "\n"
        /// unless the file is empty.
        /// </summary>
        private static string ReadFromFile(string filename)
        {
            string content = "";
            StreamReader reader = File.OpenText(filename);
            string aLine = reader.ReadLine();
            while(aLine != null)
            {
                content += aLine + "\n";
                aLine = reader.ReadLine();
            }
            reader.Close();
            return content;
        }
       
        private string location;
        public string Location
        {
            get
            {
                return location;
            }
            set{location = value;}
        }
        
        /// <summary>
        /// Spec rows kept in memory. It starts with one row describing TableSpecs itself and is
        /// replaced by the file's specs whenever GetData finds any.
        /// </summary>
        Recordset tableSpecs = new Recordset("SpecName,Fields,Types]TableSpecs;SpecName,Fields,Types;String,String,String", ";\n]".ToCharArray());
        
        private string delimiters = null;
        /// <summary>
        /// Position 0 separates values, 1 ends rows, and 2, if present, ends the heading row. Null
        /// gives ",\n\n", and a one-character value gets "\n" appended as the row delimiter.
        /// </summary>
        public string Delimiters
        {
            get
            {
                if(delimiters == null)
                    delimiters = ",\n\n";
                if(delimiters.Length < 2)
                    delimiters += "\n";
                return delimiters;
            }
            set
            {
                delimiters = value;
            }
        }
        
        

    }
}
