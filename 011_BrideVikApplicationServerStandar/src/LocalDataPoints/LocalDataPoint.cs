/*
 * One SQLite table row: an auto-increment key, an indexed name and a string value.
 */
namespace BrideVik.ApplicationServer.Standard.LocalDataPoints
{
  using SQLite;

  public class LocalDataPoint
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public string Name { get; set; }
    
    public string Value { get; set; }
  }
}
