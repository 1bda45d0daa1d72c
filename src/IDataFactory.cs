/*
 * Contract for reading, saving and appending named tables of records at a Location.
 */
namespace iomgr
{
	public interface IDataFactory
	{
		Recordset GetData(string source, string query);
		bool SaveData(string source, Recordset data);
		bool AppendData(string source, Recordset data);
		string Location { get; set; }		
	}
}
