/*
 * Declares a parameterless Database constructor that does no initialization of its own.
 */
using Xamarin.Forms;
using SQLite;
using MileZa;
using MileZa.Models;

namespace MileZa
{
    public partial class Database
    {
        public Database()
        {
           
        }
    }
}
