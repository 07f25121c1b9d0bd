using SQLite;

namespace MileZa
{
    public partial class Database
    {
        static SQLiteConnection db;
    }
}
