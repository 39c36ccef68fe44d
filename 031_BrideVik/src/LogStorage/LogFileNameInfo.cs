/*
 * Holds a year and month as an immutable value whose equality and hash code depend only on those
 * two numbers, so two instances with the same year and month compare equal.
 */
namespace BrideVik.LogStorage
{


    /// <summary>
    /// Describes the time of a Log-File
    /// </summary>
    public class LogFileNameInfo
    {


        public int Year { get; }
        public int Month { get; }


        public LogFileNameInfo(int year, int month)
        {
            Year = year;
            Month = month;
        }


        public override bool Equals(object obj)
        {

            LogFileNameInfo info = obj as LogFileNameInfo;

            if(info == null)
            {
                return false;
            }

            if(info.Year != Year)
            {
                return false;
            }

            if(info.Month != Month)
            {
                return false;
            }

            return true;

        }

        public override int GetHashCode()
        {
            // Summing the two hashes lets different pairs collide, e.g. 2020/3 and 2021/2 both
            // give 2023; Equals still tells them apart.
            return Year.GetHashCode() + Month.GetHashCode();
        }


    }
}
