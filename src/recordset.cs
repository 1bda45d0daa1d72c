/*
 * Wraps a DataTable with a cursor (rowIndex) and BOF/EOF flags. Rows can come from a DataSet, a
 * DataTable or delimited text, where each text row is split into values that fill the columns in
 * order. Cursor moves and AddNew first call Update, which accepts pending changes on the current
 * row. Reads by index or name return "" instead of throwing when the row or column is out of
 * range.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace iomgr
{
    public class Recordset
    {
        public Recordset()
        {
            
        }
        
        public Recordset(DataSet dataSet)
        {
            if(dataSet.Tables.Count > 0)
            {
                table = dataSet.Tables[0];
                MoveFirst();
            }
        }
        
        public Recordset(DataTable dataTable)
        {
            table = dataTable;
            MoveFirst();
        }
        
        /// <summary>
        /// String columns are created from fields before the rows are read, so values are named by
        /// position; no heading row is parsed here.
        /// </summary>
        public Recordset(string data, string[] fields, char colDelimiter, char rowDelimiter)
        {
            columnRowAndHeadingDelimiters = new char[] {colDelimiter};
            table = new DataTable();
            foreach(string s in fields)
                AddField(s, typeof(String));
            RetrieveData(data, colDelimiter, rowDelimiter);
        }
        
        /// <summary>
        /// With a heading delimiter, the text before it names the columns, split on the column
        /// delimiter, and the rest is rows. For ",\n\n" and "a,b\n1,2\n3,4\n", the split on "\n"
        /// gives four parts, so the else branch keeps "1,2\n3,4" and columns a and b get two rows.
        /// </summary>
        public Recordset(string data, char[] delimiters)
        {
            columnRowAndHeadingDelimiters = delimiters;
            if(columnRowAndHeadingDelimiters == null || columnRowAndHeadingDelimiters.Length < 1)
                columnRowAndHeadingDelimiters = new char[] {','};
            table = new DataTable();
            if(columnRowAndHeadingDelimiters.Length > 2)
            {
                char tableSpecDelimiter = columnRowAndHeadingDelimiters[2];
                string[] dataSpec = data.Split(tableSpecDelimiter);
                foreach(string s in dataSpec[0].Split(columnRowAndHeadingDelimiters[0]))
                    AddField(s, typeof(String));
                if(dataSpec.Length == 2)
                    data = dataSpec[1];
                else
                    data = (data + " ").Substring((data + tableSpecDelimiter).IndexOf(tableSpecDelimiter) + 1).TrimEnd();
            }
            char rowDelimiter = '\n';
            if(columnRowAndHeadingDelimiters.Length > 1)
                rowDelimiter = columnRowAndHeadingDelimiters[1];
            RetrieveData(data, columnRowAndHeadingDelimiters[0], rowDelimiter);
        }
        
        /// <summary>
        /// Empty rows are skipped, so a trailing row delimiter adds no record; afterwards the
        /// cursor returns to the first row.
        /// </summary>
        private void RetrieveData(string data, char colDelimiter, char rowDelimiter)
        {
            foreach(string aRow in data.Split(rowDelimiter))
                if(!string.IsNullOrEmpty(aRow))
                    AddNew(aRow, colDelimiter);
            MoveFirst();
        }
        
        public string this[int index]
        {
            get
            {
                string item = "";
                // Appending "" turns the cell into a string, and a cell never set reads as ""
                // because DBNull converts to an empty string.
                if(rowIndex < table.Rows.Count && index < table.Columns.Count)
                    item = table.Rows[rowIndex][index] + "";
                return item;
            }
            set
            {
                if(rowIndex < table.Rows.Count && index < table.Columns.Count)
                    table.Rows[rowIndex][index] = value;
            }
        }
        
        /// <summary>
        /// The setter adds a missing name as a string column instead of ignoring it. The change
        /// stays pending until Update accepts it on the next cursor move.
        /// </summary>
        public string this[string fieldName]
        {
            get
            {
                string item = "";
                if(rowIndex < table.Rows.Count && table.Columns.Contains(fieldName))
                    item = table.Rows[rowIndex][fieldName] + "";
                return item;
            }
            set
            {
                if(rowIndex < table.Rows.Count)
                {
                    if(!table.Columns.Contains(fieldName))
                        AddField(fieldName, typeof(String));
                    table.Rows[rowIndex].BeginEdit();
                    table.Rows[rowIndex][fieldName] = value;
                }
            }
        }
        
        public bool AddField(string fieldName, Type dataType)
        {
            bool retVal = false;
            if(!table.Columns.Contains(fieldName))
            {
                table.Columns.Add(fieldName, dataType);
                retVal = true;
            }
            return retVal;
        }
        
        /// <summary>
        /// Commits the current row, adds an empty row and makes it current, without changing the
        /// BOF or EOF flags.
        /// </summary>
        public bool AddNew()
        {
            Update();
            table.Rows.Add(table.NewRow());
            rowIndex = table.Rows.Count - 1;
            return true;
        }
        
        /// <summary>
        /// Values beyond the existing columns create string columns named "Column" plus the
        /// position. With one column "SpecName", "x;y;z" sets SpecName=x, Column2=y and Column3=z.
        /// Null rowData adds a row with one empty value.
        /// </summary>
        public bool AddNew(string rowData, char delimiter)
        {
            this.AddNew();
            int c = 1;
            foreach(string aColumn in (rowData ?? "").Split(delimiter))
            {
                string colName = "Column" + c;
                if(c <= table.Columns.Count)
                {
                    colName = table.Columns[c - 1].ColumnName;
                }
                else
                {
                    this.AddField(colName, typeof(String));
                }
                this[colName] = aColumn;
                c++;
            }
            return true;
        }
        
        public int Count
        {
            get
            {
                return table.Rows.Count;
            }
        }
        
        public int CurrentRow
        {
            get
            {
                return rowIndex;
            }
            // An out-of-range value leaves the cursor in place and sets EOF, and BOF too when the
            // value is negative or the table is empty. A valid value moves the cursor but leaves
            // both flags unchanged.
            set
            {
                if(value < table.Rows.Count && value >= 0)
                {
                    Update();
                    rowIndex = value;
                }
                else
                {
                    bof = value < 0 || table.Rows.Count < 1;
                    eof = true;
                }
            }
        }
        
        public bool BOF
        {
            get
            {
                return bof;
            }
        }
        
        public bool EOF
        {
            get
            {
                return eof;
            }
        }
        
        public IList<string> Fields
        {
            get
            {
                // The name list is rebuilt on every read, so a new table or a renamed column shows.
                IList<string> fields = new List<string>();
                foreach(DataColumn col in table.Columns)
                {
                    fields.Add(col.ColumnName);
                }
                return fields;
            }
        }
        
        /// <summary>
        /// Sets rowIndex to 0 even on an empty table, where BOF and EOF both become true and the
        /// result is false.
        /// </summary>
        public bool MoveFirst()
        {
            Update();
            rowIndex = 0;
            eof = table.Rows.Count < 1;
            bof = table.Rows.Count < 1;
            return table.Rows.Count > 0;
        }
        
        /// <summary>
        /// EOF becomes true when there is no next row while the cursor stays on the last row, so
        /// "while(!EOF) { ...; MoveNext(); }" handles every row once.
        /// </summary>
        public bool MoveNext()
        {
            bool retVal = false;
            if(table.Rows.Count > rowIndex + 1)
            {
                Update();
                rowIndex++;
                retVal = true;
            }
            bof = table.Rows.Count < 1;
            eof = !retVal;
            return retVal;
        }
        
        /// <summary>
        /// Mirrors MoveNext: BOF is set when already at the first row, and EOF only when the table
        /// is empty.
        /// </summary>
        public bool MovePrevious()
        {
            bool retVal = false;
            if(table.Rows.Count > 0 && rowIndex > 0)
            {
                Update();
                rowIndex--;
                retVal = true;
            }
            eof = table.Rows.Count < 1;
            bof = !retVal;
            return retVal;
        }
        
        public bool Update()
        {
            bool retVal = false;
            try
            {
                // Accepts pending changes on the current row. Errors, such as an index into an
                // empty table, are stored and not thrown, and the result is false.
                if(table.Rows[rowIndex].RowState != DataRowState.Unchanged)
                    table.Rows[rowIndex].AcceptChanges();
                retVal = true;
            }
            catch(Exception ex)
            {
                lastError = ex;
                retVal = false;
            }
            return retVal;
        }
        
        private char[] columnRowAndHeadingDelimiters;
        
        private DataTable table = new DataTable();
        /// <summary>
        /// Assigning null gives an empty table; the cursor position is not reset.
        /// </summary>
        public DataTable Table
        {
            get
            {
                return table;
            }
            set
            {
                if(value == null)
                    table = new DataTable();
                else
                    table = value;
            }
        }
        
        private int rowIndex = 0;
        
        private Exception lastError = null;
        
        private bool bof = false;
        
        private bool eof = false;
    }
}
