using System;

namespace iomgr
{
    /// <summary>
    /// Saves an "Orders" table to the file named by the argument, appends a row to it and prints
    /// every record read back.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            DataFileFactory factory = new DataFileFactory(args[0]);
            factory.SaveData("Orders", new Recordset("Id,Name]1,Apple\n2,Pear", ",\n]".ToCharArray()));
            factory.AppendData("Orders", new Recordset("3,Plum", new string[] {"Id", "Name"}, ',', '\n'));
            Recordset orders = factory.GetData("Orders", "SELECT Id, Name FROM Orders");
            while(!orders.EOF)
            {
                Console.WriteLine(orders["Id"] + "," + orders["Name"]);
                orders.MoveNext();
            }
        }
    }
}
