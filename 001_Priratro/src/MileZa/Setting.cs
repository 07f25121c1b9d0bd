using Xamarin.Essentials;

namespace MileZa
{
    partial class Setting
    {
        private static Setting setting;
    }
}
